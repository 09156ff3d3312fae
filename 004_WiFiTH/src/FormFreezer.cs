using System.Collections.Generic;
using System.Windows.Forms;

namespace WiFi_TH
{
    /// <summary>
    /// Holds a window still while one page is in use: Freeze disables the pages open on the form
    /// (or the given control on a form with no pages), so only a page opened afterwards takes
    /// input. Freezes nest; Unfreeze(true) lifts them all and is safe to call again.
    /// </summary>
    public class FormFreezer
    {
        private Form m_form;
        private Control m_control;
        private bool m_freezeIt;
        private int m_count;
        private List<Control> m_frozen = new List<Control>();

        public FormFreezer(Form form, Control control, bool freezeIt)
        {
            m_form = form;
            m_control = control;
            m_freezeIt = freezeIt;
        }

        public void Freeze()
        {
            if (!m_freezeIt)
            {
                return;
            }
            if (m_count++ == 0)
            {
                Control[] targets = m_form.IsMdiContainer ? m_form.MdiChildren : new Control[] { m_control };
                foreach (Control target in targets)
                {
                    if (target.Enabled)
                    {
                        target.Enabled = false;
                        m_frozen.Add(target);
                    }
                }
            }
        }

        public void Unfreeze(bool force)
        {
            m_count = force ? 0 : System.Math.Max(0, m_count - 1);
            if (m_count == 0)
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
}
