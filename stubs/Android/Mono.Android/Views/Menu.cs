// Stand-in for the options menu of Mono.Android: IMenu, IMenuItem and MenuInflater reading Resources/menu/NAME.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Phone;

namespace Android.Views
{
    public partial interface IMenuItem
    {
        /// <summary>
        /// MenuInflater adds one item per top-level item element, with only an id and a title, and
        /// casts the menu to the Menu class here.
        /// </summary>
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public partial interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in XDocument.Load(Host.FilePath(menuRes)).Root.Elements("item"))
                ((Menu)menu).Items.Add(new MenuItem(Host.Id((string)item.Attribute(android + "id")), Host.Text((string)item.Attribute(android + "title"))));
        }
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<IMenuItem> Items = new List<IMenuItem>();
        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; }
    }
}
