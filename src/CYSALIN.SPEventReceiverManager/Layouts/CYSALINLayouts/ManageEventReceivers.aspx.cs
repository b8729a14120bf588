/*
 * Backs a SharePoint layouts page that shows the event receivers on the list named by the listId
 * query value and lets the user register a new one. Page_Load hides every panel first, then shows
 * either the no-list message or the list details, which GetListDetails fills from
 * EventReceiverRepository and binds into the repeater. The add form posts back to btnAdd_Click. It
 * validates the inputs, collects messages in ltAddMessage and calls the repository, then either
 * reloads the page or shows the failure. Visibility is driven by the private Panels enum through
 * SetPanelVisibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using CYSALIN.SPEventReceiverManager.Entities;

namespace CYSALIN.SPEventReceiverManager.Layouts.CYSALIN.SPEventReceiverManager
{
    public class ManageEventReceivers : LayoutsPageBase
    {
        #region Page Elements

        protected Literal ltListDetails;
        protected Repeater rptReceivers;
        protected Literal ltNoResults;
        protected PlaceHolder AddNewReceiver;
        protected Literal ltAddMessage;
        protected TextBox txtReceiverName;
        protected DropDownList ddEventType;
        protected TextBox txtAssembly;
        protected TextBox txtClass;
        protected TextBox txtSequenceNumber;
        protected Button btnAdd;
        protected Literal ltNoList;
        protected HyperLink lnkBack;

        #endregion


        //contains listId from querystring, empty guid if invalid
        private Guid ListId
        {
            // Parsed again on each access; a missing or non-GUID value yields Guid.Empty, which
            // Page_Load treats as no list.
            get
            {
                if (Context.Request.QueryString["listId"] == null)
                    return Guid.Empty;

                Guid listId = Guid.Empty;

                try
                {
                    listId = new Guid(Context.Request.QueryString["listId"]);
                }
                catch
                {
                    return Guid.Empty;
                }

                return listId;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            SetBackLink();

            // Everything starts hidden, so each later branch only has to reveal its own panel.
            SetPanelVisibility(ManageEventReceivers.Panels.HideAll);

            if (ListId == Guid.Empty)
            {
                SetPanelVisibility(ManageEventReceivers.Panels.NoList);
                return;
            }


            GetListDetails(ListId);
            BindEventReceiverDropDown();

            // The handler is attached on every load, before ASP.NET raises postback events, but
            // only once the list id is valid, so with no list a click has no handler.
            btnAdd.Click += new EventHandler(btnAdd_Click);
        }


        void btnAdd_Click(object sender, EventArgs e)
        {
            ltAddMessage.Text = String.Empty;

            string receiverName = txtReceiverName.Text;
            string assemblyName = txtAssembly.Text;
            string className = txtClass.Text;
            // The 10000 default is always overwritten by TryParse below, which sets 0 when parsing
            // fails.
            int sequenceNo = 10000;

            // Validation messages append (fromBlank false), so several problems are shown
            // together, and any message at all stops the add below.
            if (String.IsNullOrEmpty(assemblyName))
                SetAddMessage("Please ensure you provide the full Assembly name and that it is installed in the GAC", false);
            if (String.IsNullOrEmpty(className))
                SetAddMessage("Please ensure you provide the class name", false);
            // A blank box is parsed as "0", so "" gives sequence number 0, while "abc" fails and
            // adds a message.
            if (Int32.TryParse(String.IsNullOrEmpty(txtSequenceNumber.Text) ? "0" : txtSequenceNumber.Text, out sequenceNo) == false)
                SetAddMessage("Please ensure that the Sequence number is numeric or left blank", false);


            if (!String.IsNullOrEmpty(ltAddMessage.Text))
                return;

            // The dropdown values are enum member names written by BindEventReceiverDropDown, so
            // Enum.Parse turns them back into the receiver type.
            SPEventReceiverType eventReceiverType = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), ddEventType.SelectedValue);
            EventReceiverRepository erep = new EventReceiverRepository();
            EventReceiverRepository.Responses response = erep.AddEventReceiver(ListId, receiverName, sequenceNo, eventReceiverType, assemblyName, className);

            switch (response)
            {
                case EventReceiverRepository.Responses.AddSuccess:
                    // Redirecting to the same URL reloads the page so the new receiver shows in
                    // the repeater; passing true ends the response here.
                    Context.Response.Redirect(Request.Url.PathAndQuery, true);
                    break;

                case EventReceiverRepository.Responses.AddFailed:
                    // Repository outcomes replace any earlier message, and user input is
                    // HTML-encoded before it goes into the literal.
                    SetAddMessage("There was a problem adding " + HttpUtility.HtmlEncode(className), true);
                    break;

                case EventReceiverRepository.Responses.AddFailedMissingAssembly:
                    SetAddMessage("Assembly cannot be found - " + HttpUtility.HtmlEncode(assemblyName), true);
                    break;

                case EventReceiverRepository.Responses.AddFailedMissingClass:
                    SetAddMessage(String.Format("Class '{1}' not found in Assembly '{0}'", HttpUtility.HtmlEncode(assemblyName), HttpUtility.HtmlEncode(className)), true);
                    break;

                // The repository returns ListNotExist both for a missing list and for an empty
                // assembly or class name.
                case EventReceiverRepository.Responses.ListNotExist:
                    SetAddMessage("Please ensure all fields are completed", true);
                    break;
                case EventReceiverRepository.Responses.AddFailedNoErrors:
                    SetAddMessage("The event receiver does not appear to have been added", true);
                    break;
            }
        }

        void GetListDetails(Guid listId)
        {
            EventReceiverRepository erep = new EventReceiverRepository();

            EventReceiverList eventReceiverList = erep.GetEventReceivers(listId);

            // The repository leaves ListTitle empty when the list can't be found, which serves as
            // the not-found signal here; SetPanelVisibility has no panel for this case, so the
            // literal is shown directly.
            if (String.IsNullOrEmpty(eventReceiverList.ListTitle))
            {
                ltListDetails.Text = "List not found";
                ltListDetails.Visible = true;
                return;
            }
            else
            {
                // ltListDetails holds markup with {title} and {url} placeholders that are filled
                // in place; the title is HTML-encoded.
                ltListDetails.Text = ltListDetails.Text.Replace("{title}", HttpUtility.HtmlEncode(eventReceiverList.ListTitle))
                                                        .Replace("{url}", eventReceiverList.ListUrl);

                if (eventReceiverList.EventReceivers == null || eventReceiverList.EventReceivers.Count == 0)
                {
                    SetPanelVisibility(ManageEventReceivers.Panels.NoResults);
                    return;
                }

                rptReceivers.DataSource = eventReceiverList.EventReceivers;
                // The handler must be attached before DataBind so that it runs for each item as it
                // is bound.
                rptReceivers.ItemDataBound += new RepeaterItemEventHandler(rptReceivers_ItemDataBound);
                rptReceivers.DataBind();

                SetPanelVisibility(ManageEventReceivers.Panels.Results);
            }
        }

        void rptReceivers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no data item and are skipped.
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;

            //rptTemplate <table>
            LiteralControl tableItem = e.Item.Controls[0] as LiteralControl;
            EventReceiver er = e.Item.DataItem as EventReceiver;

            if (tableItem == null || er == null)
                return;

            // Type and the two GUIDs go in unencoded; here Type is an enum name, and a GUID string
            // holds only hex digits and dashes.
            tableItem.Text = tableItem.Text.Replace("{name}", HttpUtility.HtmlEncode(er.Name))
                                            .Replace("{assembly}", HttpUtility.HtmlEncode(er.Assembly))
                                            .Replace("{class}", HttpUtility.HtmlEncode(er.Class))
                                            .Replace("{type}", er.Type)
                                            .Replace("{listid}", ListId.ToString())
                                            .Replace("{receiverid}", er.ReceiverId.ToString());
        }

        /// <summary>
        /// Hides/Shows appropriate panels based on enum passed to method
        /// Note: Panels.HideAll hides all panels
        /// </summary>
        /// <param name="panel"></param>
        void SetPanelVisibility(Panels panel)
        {
            // HideAll matches none of the comparisons, so it turns all four controls off;
            // ltListDetails is shown alongside either result panel.
            rptReceivers.Visible = panel == Panels.Results;
            ltNoResults.Visible = panel == Panels.NoResults;
            ltNoList.Visible = panel == Panels.NoList;
            ltListDetails.Visible = panel == Panels.NoResults || panel == Panels.Results;
        }

        void SetBackLink()
        {
            // Points back to the list settings page of the current web, passing the raw listId
            // value from the query string.
            lnkBack.NavigateUrl = String.Format("{0}/_layouts/listedit.aspx?List={1}", SPContext.Current.Web.Url, Context.Request.QueryString["listId"]);
        }

        void BindEventReceiverDropDown()
        {
            // On postback the items come back from view state, so adding them again would
            // duplicate every entry.
            if (IsPostBack)
                return;

            foreach (object o in Enum.GetValues(typeof(SPEventReceiverType)))
                ddEventType.Items.Add(new ListItem() { Text = o.ToString(), Value = o.ToString() });
        }

        void SetAddMessage(string msg, bool fromBlank)
        {
            // A true fromBlank replaces the current message, while false appends another
            // paragraph.
            if (fromBlank)
                ltAddMessage.Text = String.Format("<p><em>{0}</em></p>", msg);
            else
                ltAddMessage.Text += String.Format("<p><em>{0}</em></p>", msg);
        }

        private enum Panels
        {
            Results,
            NoList,
            NoResults,
            HideAll
        }
    }
}
