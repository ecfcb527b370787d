/*
 * USB variant of the port option: it always counts as configured, builds a USB port from itself,
 * selects the Usb row of editor types, and edits its driver name DiversUSB through the
 * SaisieParamUSB dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Port
{
    [Serializable]
    public class TOptionUSB : TOptionPort
    {
        public override IPort CreatePort()
        {
            return new USB(this);
        }

        public override bool IsParametrage
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The default equals the untranslated "Aucun"; the dialog falls back to its first entry
        /// when this name is not listed.
        /// </summary>
        public String DiversUSB = "Aucun";
        public TOptionUSB()
        {
            this.TypeDePort = Port.TypeDePort.USB;
        }

        public override String ParamToString()
        {
            return LoadResources.LoadPack.StringFormat("Pilote USB {0}", this.DiversUSB);
        }

        public override void Param(Form Parent)
        {
            SaisieParamUSB f = new SaisieParamUSB(this);

            // Forwards the dialog's event to this option's own subscribers.
            f.ApresParentReactive += new EventHandler(this.s_ApresParentReactive);
            f.ShowOwned(Parent);
        }

        void s_ApresParentReactive(object sender, EventArgs e)
        {
            this.OnApresParentReactive();
        }

        /// <summary>
        /// Selects the Usb row used by every print method of the base class.
        /// </summary>
        public override TypePortParam TypePortParam
        {
            get
            {
                return TypePortParam.Usb;
            }
        }
    }
}
