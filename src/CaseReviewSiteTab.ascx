<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:GroupBox id="gbSite" runat="server" Text="Site">
	<w:EditBox id="ebAddress" runat="server" Caption="Address" Bind="Review.Case.Address.FullAddress" ReadOnly="true" />
	<w:TextButton id="btAddressViewer" runat="server" Text="Address viewer" Method="OnAddressInfoViewer" />
	<br />
	<w:EditBox id="ebParcel" runat="server" Caption="Parcel" Bind="Review.Case.Parcel.ParcelNumber" ReadOnly="true" />
	<w:TextButton id="btParcelViewer" runat="server" Text="Parcel viewer" Method="OnParcelInfoViewer" />
	<br />
	<w:EditBox id="ebPropertyID" runat="server" Caption="Property" Bind="Review.Case.Property.PropertyID" ReadOnly="true" />
	<w:TextButton id="btPropertyViewer" runat="server" Text="Property viewer" Method="OnPropertyInfoViewer" />
	<br />
	<w:EditBox id="ebAsset" runat="server" Caption="Asset" Bind="Review.Case.Asset.AssetID" ReadOnly="true" />
	<w:TextButton id="btAssetViewer" runat="server" Text="Asset viewer" Method="OnAssetInfoViewer" />
	<br />
	<w:EditBox id="ebApplLocation" runat="server" Caption="Location" ReadOnly="true" />
</w:GroupBox>
