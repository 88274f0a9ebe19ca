/*
 * Fixes the settings for one installable product. The constructor passes product, vendor and
 * version to the base class, then fills inherited fields with this product's service name and
 * description, ID suffix, tag-file names and shortcut text.
 */
namespace FamForNasAndSharePointInstaller
{
    public class EcNAS : EcProducts
    {
        public EcNAS(string product, string vendor, string version) : base(product, vendor, version) 
        {
            m_Product = product;
            m_Vendor = vendor;
            // The resource base name is a literal, so it must match the name the resources are
            // embedded under in this assembly; otherwise the first lookup through rm throws.
            rm = new System.Resources.ResourceManager("FamForNasAndSharePointInstaller.Properties.Resources", System.Reflection.Assembly.GetAssembly(typeof(EcNAS)));
            m_Dictionary[TheProductKey] = 1;
            m_Fam_ID_PostFix = ":FDEC-NAS";
            m_ServiceDescription = "Discovers sensitive files on NAS and provides classification and entitlement information.";
            m_ServiceDisplayName = "IBM Security Selnetec FDEC for NAS";
            m_SwidtagBeforeName = "Selnetec-Nas-sw.txt.swidtag";
            m_SwidtagAfterName = "ibm.com_IBM_Security_Selnetec_Data_Protection_for_NAS-10.6.0.swidtag";
            IniLinkArguments = "";
            IniLinkName = "FDEC for NAS Configuration";
            IniLinkDescription = "IBM Security Selnetec EC for NAS";
        }


    }
}
