<%@ Page Language="C#" AutoEventWireup="true" Inherits="CYSALIN.SPEventReceiverManager.Layouts.CYSALIN.SPEventReceiverManager.ManageEventReceivers" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Manage Event Receivers</title></head>
<body>
<form runat="server">
    <SharePoint:FormDigest runat="server" />
    <asp:Literal ID="ltListDetails" runat="server"><h2>{title}</h2><p>Site: {url}</p></asp:Literal>
    <asp:Literal ID="ltNoList" runat="server"><p>No list was given: open this page with a valid listId.</p></asp:Literal>
    <asp:Literal ID="ltNoResults" runat="server"><p>This list has no event receivers.</p></asp:Literal>
    <asp:Repeater ID="rptReceivers" runat="server">
        <HeaderTemplate><table><tr><th>Name</th><th>Assembly</th><th>Class</th><th>Type</th><th></th></tr></HeaderTemplate>
        <ItemTemplate><tr><td>{name}</td><td>{assembly}</td><td>{class}</td><td>{type}</td><td><a href="#" onclick="var r = new XMLHttpRequest(); r.open('POST', 'EditEventReceiver.ashx?cmd=delete&amp;listId={listid}&amp;receiverId={receiverid}', false); r.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded'); r.send('__REQUESTDIGEST=' + encodeURIComponent(document.getElementById('__REQUESTDIGEST').value)); var s = JSON.parse(r.responseText).status; if (s == 'Success') location.reload(); else alert(s); return false;">Delete</a></td></tr></ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="AddNewReceiver" runat="server">
        <h3>Add an event receiver</h3>
        <asp:Literal ID="ltAddMessage" runat="server" />
        <p>Name: <asp:TextBox ID="txtReceiverName" runat="server" /></p>
        <p>Event type: <asp:DropDownList ID="ddEventType" runat="server" /></p>
        <p>Assembly: <asp:TextBox ID="txtAssembly" runat="server" /></p>
        <p>Class: <asp:TextBox ID="txtClass" runat="server" /></p>
        <p>Sequence number: <asp:TextBox ID="txtSequenceNumber" runat="server" /></p>
        <asp:Button ID="btnAdd" runat="server" Text="Add" />
    </asp:PlaceHolder>
    <p><asp:HyperLink ID="lnkBack" runat="server" Text="Back to list settings" /></p>
</form>
</body>
</html>
