/*
 * Opens a website by passing the given string to Process.Start; a null string is reported as a
 * contract failure and nothing is started.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace SelriLia
{
//----------------------------------------------------------------------------------main class: WebsiteOpener
    public
    static
    class WebsiteOpener
    {
//----------------------------------------------------------Open
    public
    static
    void
    Open(
        string iNameOfWebsite
        )
    {
        if(null != iNameOfWebsite)
        {
            Process.Start(iNameOfWebsite);
        }
        else
        {
            CONTRACTS.Fail("Website URL is null");
        }    
    }
	}
}
