using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Every item made by this menu carries the same Tag object as the menu.
    /// </summary>
    public class TaggedContextMenu : ContextMenu
    {
        public TaggedContextMenu(object tagObject)
        {
            Tag = tagObject;
        }
        /// <summary>
        ///   it adds a new MenuItem to the ContextMenu
        /// </summary>
        /// <param name="header"></param>
        public MenuItem AddMenuItem(string header, string gestureText = "")
        {

            var menuItem = NewMenuItem(header);
            // if gestureText (like Ctrl + V ) is not empty it set it as the InputGestureText
            if (!string.IsNullOrEmpty(gestureText)) menuItem.InputGestureText = gestureText;
            Items.Add(menuItem);
            return menuItem;
        }

        /// <summary>
        ///   it returns a new MenuItem that carries the tag of this ContextMenu
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public MenuItem NewMenuItem(string header)
        {
            // Items copy the menu's current Tag. Changing the menu's Tag later does not update
            // items already created.
            MenuItem menuItem = new MenuItem()
            {
                Header = header,
                Tag = Tag
            };
            return menuItem;
        }
        /// <summary>
        ///   it just adds a new separator to this ContextMenu
        /// </summary>
        public TaggedContextMenu AddSeparator()
        {
            Items.Add(new Separator());
            // Returns the menu so calls can be chained.
            return this;
        }
    }
}
