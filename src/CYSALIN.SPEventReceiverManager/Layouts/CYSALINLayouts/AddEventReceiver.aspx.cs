/*
 * Declares an empty page class with no members or behaviour.
 */
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace CYSALIN.SPEventReceiverManager.Layouts.CYSALINLayouts
{
    public class AddEventReceiver
    {
    }
}
