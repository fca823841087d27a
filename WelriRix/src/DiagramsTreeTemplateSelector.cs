/*
 * Picks a DataTemplate for the diagrams tree based on the item's type. RootItem, DiagramsItem,
 * UnitSelectorItem and UnitItem each map to a resource looked up by key from the container. If the
 * container is not a FrameworkElement, or the matching resource is missing, the base selector's
 * result is used.
 */
using System.Windows.Controls;
namespace WelriRix
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Defines a template selector for the static and dynamic subtrees.
    /// </summary>
    public class DiagramsTreeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Selects the template based on the type of the passed item.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement parent = container as FrameworkElement;
            if (parent != null)
            {
                // TryFindResource searches the container and its ancestors and returns null
                // instead of throwing, so a missing key only leads to the fallback.
                DataTemplate rootItemTemplate = parent.TryFindResource("RootItemTemplate") as DataTemplate;
                DataTemplate diagramsItemTemplate = parent.TryFindResource("DiagramsItemTemplate") as DataTemplate;
                DataTemplate unitSelectorItemTemplate = parent.TryFindResource("UnitSelectorItemTemplate") as DataTemplate;
                DataTemplate unitItemTemplate = parent.TryFindResource("UnitItemTemplate") as DataTemplate;

                if (item is RootItem && rootItemTemplate != null)
                {
                    return rootItemTemplate;
                }

                if (item is DiagramsItem && diagramsItemTemplate != null)
                {
                    return diagramsItemTemplate;
                }

                if (item is UnitSelectorItem && unitSelectorItemTemplate != null)
                {
                    return unitSelectorItemTemplate;
                }

                if (item is UnitItem && unitItemTemplate != null)
                {
                    return unitItemTemplate;
                }
            }
            // This is reached for unmatched types, missing templates or a non-FrameworkElement
            // container.
            return base.SelectTemplate(item, container);
        }
    }
}
