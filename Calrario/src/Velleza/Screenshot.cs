/*
 * A UISprite subclass with no members of its own.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.Print;
using Android.Print.Pdf;

namespace Velleza
{
    public class Screenshot : UISprite
    {
    }
}
