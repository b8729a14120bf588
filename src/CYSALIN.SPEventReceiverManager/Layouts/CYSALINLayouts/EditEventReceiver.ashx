<%@ WebHandler Language="C#" Class="CYSALIN.SPEventReceiverManager.Layouts.CYSALINLayouts.EditEventReceiver" %>
