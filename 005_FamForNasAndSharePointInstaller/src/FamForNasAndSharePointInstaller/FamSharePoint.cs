/*
 * Supplies one edition's settings: the constructor fills fields EcProducts declares, which its
 * Install, RegisterService, WriteSettings and CreateLink read later.
 */
namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// Product settings for the SharePoint edition of FAM (same shape as EcNAS). The constructor fills fields that the
    /// base class declares.
    /// </summary>
    public class FamSharePoint : EcProducts
    {
        public FamSharePoint(string product, string vendor, string version) : base(product, vendor, version)
        {
            m_Product = product;
            m_Vendor = vendor;
            rm = new System.Resources.ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", System.Reflection.Assembly.GetAssembly(typeof(FamSharePoint)));
            // WriteSettings writes this number as the Product value; 4 marks this edition.
            m_Dictionary[TheProductKey] = 4;
            m_Fam_ID_PostFix = ":FAM-SP";
            m_ServiceDescription = "Monitors file activity on SharePoint and reports it to the Selnetec appliance.";
            m_ServiceDisplayName = "IBM Security Selnetec FAM for SharePoint";
            // The same source swidtag name as the SharePoint EC edition; each edition renames it
            // to its own after name once copied.
            m_SwidtagBeforeName = "Selnetec-SP-sw.txt.swidtag";
            m_SwidtagAfterName = "ibm.com_IBM_Security_Selnetec_File_Activity_Monitor_for_SharePoint-10.6.0.swidtag";
            IniLinkArguments = "";
            IniLinkName = "FAM for SharePoint Configuration";
            IniLinkDescription = "IBM Security Selnetec FAM for SharePoint";
        }
    }
}
