/*
 * A ListView subclass with no members of its own.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    public class CustomListView : ListView
    {
    }
}
