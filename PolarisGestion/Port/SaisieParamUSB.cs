/*
 * Lets the user pick the USB printer driver name stored in a TOptionUSB. The default constructor
 * fills the combo with a translated "Aucun" entry followed by every name ListeDriverUSB finds. The
 * constructor that takes an option then preselects the stored name. The OK handler writes the
 * selection back into that same option object. ListeDriverUSB reads the local machine registry and
 * a next-generation enumeration, and it keeps symbolic names only for ports that report as
 * available.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using VegaControl;
using AvForm;
using VegaControl.Templates;

namespace Port
{
    public partial class SaisieParamUSB : VForm
    {
        /// <summary>
        /// Option object edited in place; set only by the constructor that takes it, and written by
        /// vOk_Click.
        /// </summary>
        private TOptionUSB _OptionUSB;

        public SaisieParamUSB()
        {
            this.InitializeComponent();
            // Index 0 is always this "none" entry, and the fallback in the other constructor
            // relies on that.
            this.vComboBox1.Items.Add(LoadResources.LoadPack.Translate("Aucun"));

            foreach (String name in ListeDriverUSB())
                this.vComboBox1.Items.Add(name);
        }
        public SaisieParamUSB(TOptionUSB OptionUSB) : this()
        {
            _OptionUSB = OptionUSB;

            // Selection is made by value; if the stored name is not in the list, the check below
            // sees a mismatch and falls back to index 0.
            this.vComboBox1.SelectedItem = _OptionUSB.DiversUSB;

            if ((String)this.vComboBox1.SelectedItem != _OptionUSB.DiversUSB)
                this.vComboBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// Closing without writing leaves DiversUSB at its previous value.
        /// </summary>
        private void vAnnule_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            // Only this handler copies the chosen combo text into DiversUSB.
            _OptionUSB.DiversUSB = (String)this.vComboBox1.SelectedItem;
            this.Close();
        }

        /// <summary>
        /// Collects names from three sources in order: device descriptions under Enum\USBPRINT,
        /// symbolic names of Enum\USB devices whose service is usbprint, then next-generation
        /// entries prefixed with "NEXT:". A registry key that is absent skips its source.
        /// </summary>
        public static List<string> ListeDriverUSB()
        {
            List<String> ls = new List<String>();

            //l'énumération USBPRINT provient des drivers suivant
            //DOT4
            //Eltron Driver
            using (Microsoft.Win32.RegistryKey Enum = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USBPRINT"))
            {
                if (Enum != null)
                {
                    foreach (string MDL in Enum.GetSubKeyNames())
                    {
                        using (Microsoft.Win32.RegistryKey _MDL = Enum.OpenSubKey(MDL))
                        {
                            foreach (string entry in _MDL.GetSubKeyNames())
                            {
                                using (Microsoft.Win32.RegistryKey _entry = _MDL.OpenSubKey(entry))
                                {
                                    String name = "";
                                    // The empty default and the swallowed cast failure mean that a
                                    // missing or non-string DeviceDesc is skipped; a name already
                                    // in the list is not added again.
                                    try { name = (String)_entry.GetValue("DeviceDesc", ""); }
                                    catch { }
                                    if (name != "")
                                        if (ls.IndexOf(name) < 0)
                                            ls.Add(name);
                                }
                            }
                        }
                    }
                }
            }

            //les périphériques USB servis par usbprint
            using (Microsoft.Win32.RegistryKey Enum = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB"))
            {
                if (Enum != null)
                {
                    foreach (string MDL in Enum.GetSubKeyNames())
                    {
                        using (Microsoft.Win32.RegistryKey _MDL = Enum.OpenSubKey(MDL))
                        {
                            foreach (string entry in _MDL.GetSubKeyNames())
                            {
                                using (Microsoft.Win32.RegistryKey _entry = _MDL.OpenSubKey(entry))
                                {
                                    String name = "";
                                    try { name = (String)_entry.GetValue("Service", ""); }
                                    catch { }
                                    // Only devices whose Service value equals usbprint, compared
                                    // without case, go on to the symbolic name lookup.
                                    if (name.ToLower() == "usbprint")
                                    {
                                        using (Microsoft.Win32.RegistryKey _parm = _entry.OpenSubKey("Device Parameters"))
                                        {
                                            name = "";
                                            try { name = (String)_parm.GetValue("SymbolicName", ""); }
                                            catch { }
                                            if (name != "")
                                            {
                                                // Keeps the text up to the first closing brace, then
                                                // the first four characters are dropped. For
                                                // example, "abcdXY{g}rest" becomes "abcdXY{g}", then
                                                // "XY{g}", which is probed as \\.\XY{g} and added
                                                // only when available.
                                                name = name.Split('}')[0] + "}";
                                                if (Port.OpenPort.xPort.IsPortAvailable(@"\\.\" + name.Substring(4)) == Port.OpenPort.xPort.PortStatus.available)
                                                    ls.Add(name.Substring(4));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //les Next Generation une autre énum avec d'autres descriptions


            foreach (USB.USBPrinNextGen item in USB.GetEnumNextGen())
                if (Port.OpenPort.xPort.IsPortAvailable(@"\\.\" + item.USBPRINT.Substring(4)) == Port.OpenPort.xPort.PortStatus.available)
                    ls.Add("NEXT:" + item.USBPRINT.Substring(4));


            // The list order becomes the order of the combo entries after "Aucun".
            return ls;
        }
    }
}
