/*
 * Wraps the current web's list event receiver collections for the page and the handler.
 * GetEventReceivers copies a list's receivers into plain EventReceiver records, AddEventReceiver
 * registers a new definition, and DeleteEventReceiver removes one by id. Each method looks the
 * list up by GUID in SPContext.Current.Web, so it needs a SharePoint request context. Expected
 * outcomes are reported through the Responses enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CYSALIN.SPEventReceiverManager.Entities
{
    public class EventReceiverRepository
    {
        #region GetEventReceivers method

        public EventReceiverList GetEventReceivers(Guid listId)
        {
            // erl starts with an empty title and URL, which callers read as list not found.
            EventReceiverList erl = new EventReceiverList();
            SPList list = SPContext.Current.Web.Lists[listId];
            if (list == null)
            {
                return erl;
            }

            erl.ListUrl = list.ParentWebUrl;
            erl.ListTitle = list.Title;

            if (list.EventReceivers == null || list.EventReceivers.Count == 0)
            {
                return erl;
            }

            // Each SPEventReceiverDefinition is copied into a record whose Type is the enum name,
            // and the records are then sorted by Name.
            var eventReceivers = from eventReceiver in list.EventReceivers.Cast<SPEventReceiverDefinition>()
                                 select new EventReceiver
                                 {
                                     Name = eventReceiver.Name,
                                     Assembly = eventReceiver.Assembly,
                                     Class = eventReceiver.Class,
                                     Type = eventReceiver.Type.ToString(),
                                     ReceiverId = eventReceiver.Id
                                 };

            erl.EventReceivers.AddRange(eventReceivers.OrderBy(x => x.Name));

            return erl;
        }

        #endregion

        #region AddEventReceiver method

        public Responses AddEventReceiver(Guid listId, string receiverName, int sequenceNumber,
                                            SPEventReceiverType eventReceiverType, string assembly, string className)
        {
            SPList list = SPContext.Current.Web.Lists[listId];
            // Empty class or assembly names are also reported as ListNotExist, before any
            // definition is created.
            if (list == null || String.IsNullOrEmpty(className) || String.IsNullOrEmpty(assembly))
            {
                return Responses.ListNotExist;
            }

            SPEventReceiverDefinition eventReceiverDef = list.EventReceivers.Add();
            eventReceiverDef.Name = receiverName;
            eventReceiverDef.Synchronization = SPEventReceiverSynchronization.Default;
            eventReceiverDef.Type = eventReceiverType;
            eventReceiverDef.SequenceNumber = sequenceNumber;
            eventReceiverDef.Assembly = assembly;
            eventReceiverDef.Class = className;

            try
            {
                // Load failures are told apart by exception message text. For example, a message
                // containing "Could not load type" maps to AddFailedMissingClass, while other
                // InvalidOperationExceptions map to AddFailed; the assembly text is checked first.
                eventReceiverDef.Update();
            }
            catch (System.InvalidOperationException ex)
            {
                //check whether the details of the receiver were incorrect
                if (ex.Message.Contains("Could not load file or assembly"))
                    return Responses.AddFailedMissingAssembly;
                else if (ex.Message.Contains("Could not load type"))
                    return Responses.AddFailedMissingClass;
                else
                    return Responses.AddFailed;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return Responses.AddSuccess;
        }

        #endregion

        #region Delete method
        public Responses DeleteEventReceiver(Guid listId, Guid eventReceiverId)
        {
            SPList list = SPContext.Current.Web.Lists[listId];
            if (list == null)
            {
                return Responses.ListNotExist;
            }

            // A receiver id that isn't on this list gives EventReceiverDoesNotExist without
            // changing anything.
            if (list.EventReceivers.EventReceiverDefinitionExist(eventReceiverId))
            {
                // Unsafe updates are turned on only when the request's form digest validates, and
                // they are turned back off after the delete.
                list.ParentWeb.AllowUnsafeUpdates = SPUtility.ValidateFormDigest();
                list.EventReceivers[eventReceiverId].Delete();
                list.ParentWeb.AllowUnsafeUpdates = false;
            }
            else
            {
                return Responses.EventReceiverDoesNotExist;
            }

            return Responses.Success;
        }
        #endregion

        /// <summary>
        /// Outcomes for add and delete; the handler sends the member name as its JSON status.
        /// </summary>
        public enum Responses
            {
                ListNotExist, EventReceiverDoesNotExist, EventReceiverExists,
                Success, AddSuccess, AddFailed,AddFailedMissingAssembly,
                AddFailedMissingClass, AddFailedNoErrors
            }
    }
}
