using System.Collections.Generic;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Holds the MDI main window still while one page is in use: Freeze disables the pages open
    /// on it, so only a page opened afterwards takes input. Unfreeze lifts it and is safe to call
    /// again.
    /// </summary>
    public class FormFreezer
    {
        private Form m_form;
        private List<Control> m_frozen = new List<Control>();

        public FormFreezer(Form form, Control control, bool freezeIt)
        {
            m_form = form;
        }

        public void Freeze()
        {
            foreach (Form page in m_form.MdiChildren)
            {
                if (page.Enabled)
                {
                    page.Enabled = false;
                    m_frozen.Add(page);
                }
            }
        }

        public void Unfreeze(bool force)
        {
            foreach (Control target in m_frozen)
            {
                if (!target.IsDisposed)
                {
                    target.Enabled = true;
                }
            }
            m_frozen.Clear();
        }
    }
}
