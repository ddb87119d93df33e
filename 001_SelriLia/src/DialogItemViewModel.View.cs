using System.Windows.Forms;

namespace SelriLia
{
}
