/*
 * Supplies one edition's settings: the constructor fills fields EcProducts declares, which its
 * Install, RegisterService, WriteSettings and CreateLink read later.
 */
namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// Product settings for the SharePoint edition of FDEC (same shape as EcNAS). The constructor fills fields that the
    /// base class declares.
    /// </summary>
    public class EcSharePoint : EcProducts
    {
        public EcSharePoint(string product, string vendor, string version) : base(product, vendor, version)
        {
            m_Product = product;
            m_Vendor = vendor;
            rm = new System.Resources.ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", System.Reflection.Assembly.GetAssembly(typeof(EcSharePoint)));
            // WriteSettings writes this number as the Product value; 2 marks this edition.
            m_Dictionary[TheProductKey] = 2;
            m_Fam_ID_PostFix = ":FDEC-SP";
            m_ServiceDescription = "Discovers sensitive files on SharePoint and provides classification and entitlement information.";
            m_ServiceDisplayName = "IBM Security Selnetec FDEC for SharePoint";
            // Install renames the copied swidtag file from this name to the after name in the
            // destination folder, but only if the source folder holds it.
            m_SwidtagBeforeName = "Selnetec-SP-sw.txt.swidtag";
            m_SwidtagAfterName = "ibm.com_IBM_Security_Selnetec_Data_Protection_for_SharePoint-10.6.0.swidtag";
            IniLinkArguments = "";
            IniLinkName = "FDEC for SharePoint Configuration";
            IniLinkDescription = "IBM Security Selnetec EC for SharePoint";
        }
    }
}
