/*
 * Provides a WPF user control for scheduled jobs and a template selector that picks an editor
 * template for each job type listed in JobActions.Actions. The templates are built once, on first
 * use, and cached in a static dictionary keyed by job type. An action whose ViewType is a
 * FrameworkElement gets a template that creates that view. Every other action shares an empty
 * Border template. SelectTemplate expects the item itself to be a Type and returns null for
 * anything else or for an unknown type.
 */
using Lantavex.UI.Desktop;
using Csbehere.Modules.Scheduling.Quartz;
using MilaLio.Scheduling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Csbehere.Modules.Scheduling
{
    public partial class JobV : UserControlBase
    {
        public JobV()
        {
            InitializeComponent();
        }
    }
    public class ExtraPropertiesTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// Filled on first read of ExtraTemplates; ToDictionary throws if two actions share a
        /// JobType.
        /// </summary>
        private static Dictionary<Type, DataTemplate> _extraTemplates;
        public static Dictionary<Type, DataTemplate> ExtraTemplates => _extraTemplates ??=
              GetJobTemplates().ToDictionary(t => t.Type, t => t.Template);
        private static DataTemplate _defaultTemplate;
        private static DataTemplate DefaultTemplate => _defaultTemplate ??= new DataTemplate(typeof(AJobBase)) { VisualTree = new FrameworkElementFactory(typeof(Border)) };
        private static IEnumerable<(Type Type, DataTemplate Template)> GetJobTemplates()
        {
            foreach (var a in JobActions.Actions)
            {
                if (a.ViewType != null && typeof(FrameworkElement).IsAssignableFrom(a.ViewType))
                {
                    var fEF = new FrameworkElementFactory(a.ViewType);

                    // OneWayToSource sends the created view's own DataContext outward into
                    // CurrentItem.ActionDCtx of the nearest ContentControl's DataContext; nothing
                    // flows from that property into the view.
                    Binding b = new()
                    {
                        Path = new PropertyPath("DataContext.CurrentItem.ActionDCtx"),
                        Mode = BindingMode.OneWayToSource,
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContentControl), 1)
                    };
                    fEF.SetBinding(FrameworkElement.DataContextProperty, b);
                    DataTemplate dt = new(a.JobType) { VisualTree = fEF };
                    yield return (a.JobType, dt);
                }
                else
                {
                    // The same DataTemplate instance is reused for all actions without a usable
                    // view.
                    yield return (a.JobType, DefaultTemplate);
                }

            }
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container) => item is Type t && ExtraTemplates.TryGetValue(t, out var result) ? result : null;
    }
}
