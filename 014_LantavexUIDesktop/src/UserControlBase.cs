/*
 * Base user control that highlights edited inputs until the bound view model saves or the data
 * context changes. On load it hooks the change events of descendant text, password, combo, check
 * and radio boxes. The first change to a control adds a border adorner or drop shadow and records
 * an undo action for that control. A save reported through INotifyContextSaved, or a DataContext
 * switch, runs every undo action and clears the record.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Lantavex.UI.Generic;

namespace Lantavex.UI.Desktop
{
    public class UserControlBase : UserModule
    {
        /// <summary>
        /// Holds at most one entry per control; an existing entry stops a second adorner or shadow
        /// from being added.
        /// </summary>
        private Dictionary<Visual, Action> revertactions = new Dictionary<Visual, Action>();

        public UserControlBase()
        {
            DataContextChanged += Base_DataContextChanged;
            Loaded += Base_Loaded;
        }

		private void Base_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // Any non-null DataContext must implement INotifyContextSaved, or these casts throw.
            if (e.OldValue != null)
            {
                (((INotifyContextSaved)e.OldValue)).OnSave -= Base_OnSave;
            }
            if (e.NewValue != null)
            {
                (((INotifyContextSaved)e.NewValue)).OnSave -= Base_OnSave;
                (((INotifyContextSaved)e.NewValue)).OnSave += Base_OnSave;
            }

			// Queued on the dispatcher, so the revert runs after the work currently in progress
			// rather than immediately.
			Dispatcher.BeginInvoke(new Action(RevertAllActions));
        }

		private void Base_Loaded(object sender, RoutedEventArgs e)
        {
            // Only controls in the visual tree at load time are hooked.
            this.ForEachVisualChildren<TextBox>((textBox) => textBox.TextChanged += changed_SetAdorner);
            this.ForEachVisualChildren<PasswordBox>((textBox) => textBox.PasswordChanged += changed_SetAdorner);
            this.ForEachVisualChildren<ComboBox>((comboBox) => comboBox.SelectionChanged += changed_SetAdorner);
            this.ForEachVisualChildren<CheckBox>((checkBox) => { checkBox.Checked += changed_SetDropShadow; checkBox.Unchecked += changed_SetDropShadow; });
            // Radio buttons lose the shadow when unchecked, while check boxes keep it after either
            // change.
            this.ForEachVisualChildren<RadioButton>((rb) => { rb.Checked += changed_SetDropShadow; rb.Unchecked += changed_UnSetDropShadow; });
        }

        private void SetDropShadow(FrameworkElement fe)
        {
            if (!revertactions.ContainsKey(fe))
            {
                var oldeffect = fe.Effect;
                fe.UseLayoutRounding = true;
                fe.Effect = Constants.ShadowEffect;
                // Reverting restores the previous effect instead of just clearing it.
                revertactions.Add(fe, () => { fe.Effect = oldeffect; });
            }
        }

        private void UnSetDropShadow(FrameworkElement fe)
        {
            Action revertaction;
            if (revertactions.TryGetValue(fe, out revertaction))
            {
                revertaction();
                revertactions.Remove(fe);
            }
        }

        private void SetAdorner(UIElement u)
        {
            if (!revertactions.ContainsKey(u))
            {
                var al = AdornerLayer.GetAdornerLayer(u);
                // Without an adorner layer nothing is recorded, so a later change tries again.
                if (al != null)
                {
                    BorderAdorner ba = new BorderAdorner(u);
                    al.Add(ba);
                    revertactions.Add(u, () => { al.Remove(ba); });
                    // Keeps the adorner's visibility in step with the element's.
                    u.IsVisibleChanged += (s, e) => ba.Visibility = u.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void changed_SetDropShadow(object sender, RoutedEventArgs e)
        {
            SetDropShadow(((FrameworkElement)sender));
        }

        private void changed_UnSetDropShadow(object sender, RoutedEventArgs e)
        {
            UnSetDropShadow((FrameworkElement)sender);
        }

        private void changed_SetAdorner(object sender, RoutedEventArgs e)
        {
            SetAdorner((UIElement)sender);
        }

        private void RevertAllActions()
        {
            foreach (var a in revertactions.Values)
            {
                a();
            }
            revertactions.Clear();
        }
        private void Base_OnSave(object sender, EventArgs e)
        {
            RevertAllActions();
        }
    }
}
