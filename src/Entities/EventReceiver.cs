/*
 * Flat record of one list event receiver, with its type held as text.
 */
using System;

namespace CYSALIN.SPEventReceiverManager.Entities
{
    public class EventReceiver
    {
        public String Name;
        public String Assembly;
        public String Class;
        public String Type;
        public Guid ReceiverId;
    }
}
