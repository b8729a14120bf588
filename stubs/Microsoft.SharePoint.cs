// Stand-in for SharePoint 2010: only the Microsoft.SharePoint members that CYSALIN.SPEventReceiverManager calls.
// The lists come from lists.xml; receivers added or deleted are kept in memory while the site runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        //one per request
        public static SPContext Current
        {
            get { return (SPContext)(HttpContext.Current.Items["SPContext"] ?? (HttpContext.Current.Items["SPContext"] = new SPContext())); }
        }

        public SPWeb Web = new SPWeb();
    }

    public class SPWeb
    {
        public bool AllowUnsafeUpdates;
        public SPListCollection Lists = new SPListCollection();

        //the running site's own address, taken from the request
        public string Url
        {
            get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'); }
        }
    }

    public class SPListCollection
    {
        //null for an unknown list
        public SPList this[Guid listId]
        {
            get
            {
                SPList list;
                // an unknown list id gives null in this stub, unlike SharePoint, which throws
                return SPContentDatabase.Lists.TryGetValue(listId, out list) ? list : null;
            }
        }
    }

    public class SPList
    {
        public string Title;
        public SPEventReceiverDefinitionCollection EventReceivers = new SPEventReceiverDefinitionCollection();

        public SPWeb ParentWeb
        {
            get { return SPContext.Current.Web; }
        }

        //server-relative path of the site
        public string ParentWebUrl
        {
            get { return HttpRuntime.AppDomainAppVirtualPath; }
        }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        internal List<SPEventReceiverDefinition> Definitions = new List<SPEventReceiverDefinition>();

        public int Count
        {
            get { return Definitions.Count; }
        }

        public SPEventReceiverDefinition this[Guid eventReceiverId]
        {
            get { return Definitions.Find(d => d.Id == eventReceiverId); }
        }

        //a new definition, which joins the collection on Update()
        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition(this);
        }

        public bool EventReceiverDefinitionExist(Guid eventReceiverId)
        {
            return this[eventReceiverId] != null;
        }

        public IEnumerator GetEnumerator()
        {
            return Definitions.GetEnumerator();
        }
    }

    public class SPEventReceiverDefinition
    {
        private readonly SPEventReceiverDefinitionCollection collection;

        public Guid Id { get; private set; }
        public string Name;
        public string Assembly;
        public string Class;
        public SPEventReceiverType Type;
        public int SequenceNumber;
        public SPEventReceiverSynchronization Synchronization;

        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection collection)
        {
            this.collection = collection;
        }

        //loads the receiver's assembly and looks its class up; when both are found the definition joins its collection
        public void Update()
        {
            System.Reflection.Assembly assembly;
            try
            {
                assembly = System.Reflection.Assembly.Load(Assembly);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(String.Format("Could not load file or assembly '{0}'", Assembly), ex);
            }

            if (assembly.GetType(Class) == null)
                throw new InvalidOperationException(String.Format("Could not load type '{0}' from assembly '{1}'", Class, Assembly));

            if (Id == Guid.Empty)
            {
                Id = Guid.NewGuid();
                collection.Definitions.Add(this);
            }
        }

        //refused unless unsafe updates are allowed
        public void Delete()
        {
            if (!SPContext.Current.Web.AllowUnsafeUpdates)
                throw new InvalidOperationException("The security validation for this page is invalid");
            collection.Definitions.Remove(this);
        }
    }

    public enum SPEventReceiverType
    {
        /// <summary>
        /// only six item events exist here; SharePoint's SPEventReceiverType also has list, field,
        /// web and other events
        /// </summary>
        ItemAdding, ItemUpdating, ItemDeleting, ItemAdded, ItemUpdated, ItemDeleted
    }

    public enum SPEventReceiverSynchronization
    {
        /// <summary>
        /// only Default exists here; SharePoint also has Synchronous and Asynchronous
        /// </summary>
        Default
    }
}

namespace Microsoft.SharePoint.Administration
{
    //holds the site's content: its lists, read once from lists.xml in the site's bin folder
    public static class SPContentDatabase
    {
        internal static Dictionary<Guid, SPList> Lists = new Dictionary<Guid, SPList>();

        static SPContentDatabase()
        {
            foreach (XElement list in XDocument.Load(Path.Combine(HttpRuntime.BinDirectory, "lists.xml")).Root.Elements())
                Lists.Add(new Guid((string)list.Attribute("id")), new SPList() { Title = (string)list.Attribute("title") });
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        //true when the posted __REQUESTDIGEST is the one a FormDigest control rendered
        public static bool ValidateFormDigest()
        {
            return HttpContext.Current.Request.Form["__REQUESTDIGEST"] == WebControls.FormDigest.Digest;
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    //a _layouts application page
    public class LayoutsPageBase : Page
    {
    }

    //renders the site's form digest as the hidden field __REQUESTDIGEST
    public class FormDigest : Control
    {
        internal static readonly string Digest = Guid.NewGuid().ToString();

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"__REQUESTDIGEST\" id=\"__REQUESTDIGEST\" value=\"{0}\" />", Digest);
        }
    }
}
