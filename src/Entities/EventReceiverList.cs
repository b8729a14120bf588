/*
 * Result of a receiver lookup; an empty ListTitle marks a list that wasn't found.
 */
using System;
using System.Collections.Generic;

namespace CYSALIN.SPEventReceiverManager.Entities
{
    public class EventReceiverList
    {
        public String ListTitle = String.Empty;
        public String ListUrl = String.Empty;
        public List<EventReceiver> EventReceivers = new List<EventReceiver>();
    }
}
