/*
 * Serves JSON commands over HTTP for list event receivers. ProcessRequest reads cmd, listId and
 * receiverId from the query string, turns missing or malformed GUIDs into Guid.Empty, and then
 * dispatches on cmd. Only "delete" is handled, through DeleteCmd, which calls
 * EventReceiverRepository.DeleteEventReceiver and reports the resulting enum name as the status.
 * Every outcome, errors included, is written back as a serialized JsonResponse such as
 * {"status":"Success"}.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Text;
using CYSALIN.SPEventReceiverManager.Entities;

namespace CYSALIN.SPEventReceiverManager.Layouts.CYSALINLayouts
{
    public class EditEventReceiver : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Reuse across requests works because the handler keeps no per-request fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string cmd = context.Request.QueryString["cmd"] == null ? String.Empty : context.Request.QueryString["cmd"];
            Guid listId = Guid.Empty;

            try
            {
                // A value that isn't a GUID makes the Guid constructor throw, and the catch turns
                // it into Guid.Empty, the same as a missing value.
                listId = context.Request.QueryString["listId"] == null ? Guid.Empty : new Guid(context.Request.QueryString["listId"]);
            }
            catch
            {
                listId = Guid.Empty;
            }

            Guid receiverId = Guid.Empty;
            try
            {
                receiverId = context.Request.QueryString["receiverId"] == null ? Guid.Empty : new Guid(context.Request.QueryString["receiverId"]);
            }
            catch
            {
                receiverId = Guid.Empty;
            }

            JsonResponse jr = null;
            switch (cmd)
            {

                case "delete":
                    // An empty receiverId means absent or malformed; listId is not checked here
                    // and goes to the repository as parsed.
                    if (receiverId == Guid.Empty)
                    {
                        //no receiverId passed, send error status
                        jr = new JsonResponse() { status = "missing receiverId" };
                    }
                    else
                    {
                        jr = DeleteCmd(listId, receiverId);
                    }
                    break;

                default:
                    jr = new JsonResponse() { status = "invalid cmd" };
                    break;
            }

            //serialize and send response
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringBuilder sb = new StringBuilder();
            serializer.Serialize(jr, sb);

            // Clear drops any output already buffered, so the body holds only the JSON.
            context.Response.Clear();
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.Write(sb.ToString());
        }

        #endregion

        #region Request command methods

        JsonResponse DeleteCmd(Guid listId, Guid receiverId)
        {
            EventReceiverRepository erep = new EventReceiverRepository();
            EventReceiverRepository.Responses res = erep.DeleteEventReceiver(listId, receiverId);
            // The status is the enum member's name, so Responses.EventReceiverDoesNotExist is sent
            // as "EventReceiverDoesNotExist".
            return new JsonResponse() { status = res.ToString() };
        }

        JsonResponse AddCmd(Guid listId, string receiverType, string assemblyName, string className)
        {
            EventReceiverRepository erep = new EventReceiverRepository();
            return new JsonResponse() { status = "not set" };
        }

        #endregion
    }
}
