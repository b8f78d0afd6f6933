using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppTurismo.Controls
{
}
