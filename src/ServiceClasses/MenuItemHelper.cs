/*
 * Builds and finds context-menu items for exams. CreateMenuItem titles an item with the exam, tags
 * it with the exam object and picks its icon from the exam. FindMenuItemByTag compares each item's
 * Tag, as a string, with the given string.
 */
using ExamCreator.DataClass;
using System.Windows.Controls;

namespace ExamCreator.ServiceClasses
{
    public class MenuItemHelper
    {
        public static MenuItem FindMenuItemByTag(ContextMenu contextMenu, string tag)
        {
            foreach (var menuItem in contextMenu.Items)
            {
                // Entries that are not MenuItems, such as separators, are skipped, and an item
                // whose Tag is null never matches.
                if (menuItem is MenuItem && tag == (menuItem as MenuItem)?.Tag?.ToString())
                    return menuItem as MenuItem;
            }
            return null;
        }

        public static MenuItem CreateMenuItem(Exam exam)
        {
            var menuItem = new MenuItem()
            {
                Header = exam.Title,
                Tag = exam,
                Icon = new Material.Icons.WPF.MaterialIcon()
                {
                    Kind = RichTextHelper.GetIconKind(exam)
                }
            };
            return menuItem;
        }
    }
}
