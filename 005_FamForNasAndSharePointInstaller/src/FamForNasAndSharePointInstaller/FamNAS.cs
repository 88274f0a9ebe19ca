namespace FamForNasAndSharePointInstaller
{
    /// <summary>
    /// Product settings for the NAS edition of FAM (same shape as EcNAS). The constructor fills fields that the
    /// base class declares.
    /// </summary>
    public class FamNAS : EcProducts
    {
        public FamNAS(string product, string vendor, string version) : base(product, vendor, version)
        {
            m_Product = product;
            m_Vendor = vendor;
            rm = new System.Resources.ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", System.Reflection.Assembly.GetAssembly(typeof(FamNAS)));
            m_Dictionary[TheProductKey] = 3;
            m_Fam_ID_PostFix = ":FAM-NAS";
            m_ServiceDescription = "Monitors file activity on NAS and reports it to the Selnetec appliance.";
            m_ServiceDisplayName = "IBM Security Selnetec FAM for NAS";
            m_SwidtagBeforeName = "Selnetec-Nas-sw.txt.swidtag";
            m_SwidtagAfterName = "ibm.com_IBM_Security_Selnetec_File_Activity_Monitor_for_NAS-10.6.0.swidtag";
            IniLinkArguments = "";
            IniLinkName = "FAM for NAS Configuration";
            IniLinkDescription = "IBM Security Selnetec FAM for NAS";
        }
    }
}
