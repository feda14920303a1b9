/*
 * Decides whether a UI element tagged with an Item name is granted access for the logged-in
 * person. Setting Item hooks the element's Loaded event, but only when a global connection string
 * exists. On load, the handler walks up the logical tree to the nearest element with Container
 * set. It then queries the roles of the logged-in person for that module. The sender must
 * implement IAccessControlledItem.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;

namespace Csbehere.AttachedProperties {
	public class AccessControl {
		public static readonly DependencyProperty ItemProperty =
			DependencyProperty.RegisterAttached("Item", typeof(string), typeof(AccessControl), new PropertyMetadata(default(string), ItemChangedCallback));

		/// <summary>
		/// Jmeno modulu kde je parent control
		/// </summary>
		public static readonly DependencyProperty ContainerProperty =
			DependencyProperty.RegisterAttached("Container", typeof(string), typeof(AccessControl));

		public static string GetItem(DependencyObject obj) {
			return (string)obj.GetValue(ItemProperty);
		}


		public static void SetItem(DependencyObject obj, string value) {
			obj.SetValue(ItemProperty, value);
		}


		public static string GetContainer(DependencyObject obj) {
			return (string)obj.GetValue(ContainerProperty);
		}


		public static void SetContainer(DependencyObject obj, string value) {
			obj.SetValue(ContainerProperty, value);
		}

		/// <summary>
		/// The check is deferred to Loaded, when the element sits in its logical tree and the
		/// Container ancestor can be found.
		/// </summary>
		public static void ItemChangedCallback(object sender, DependencyPropertyChangedEventArgs e) {
			if (CsbehereDbContext.GlobalConnectionString != null) {
				((FrameworkElement)sender).Loaded += AccessControlItemLoaded;
			}
		}

		private static void AccessControlItemLoaded(object sender, EventArgs e) {
			// With nobody logged in, every item is granted access and no database query runs.
			if (App.LoggedPersonId == null) {
				((IAccessControlledItem)sender).AccessGranted = true;
				return;
			}
			var item = (DependencyObject)sender;
			var itemName = GetItem((DependencyObject)sender);
			// The walk starts at the item itself, so an element carrying both Item and Container
			// is its own container; reaching the root without a Container throws.
			while (GetContainer(item) == null) {
				item = LogicalTreeHelper.GetParent(item);
				if (item == null) {
					throw new Exception("no access control container found for access control item '" + itemName + "'");
				}
			}
			var containerName = GetContainer(item);

			using var ctx = new CsbehereDbContext();
			// Collects the distinct sub-item access types over the person's roles linked to this
			// module; for example, roles giving OnlySelected and FullAccess yield both values.
			var hasSubItemAccess = ctx.rolemoduleaccesses
					.Where(rma => rma.modulename == containerName)
					.Join(ctx.person_allroles.Where(par => par.personid == App.LoggedPersonId), rma => rma.roleid, par => par.roleid, (rma, par) => rma.subitemaccesstype)
					.Distinct().ToList();

			// FullAccess on any role returns early, leaving AccessGranted untouched here.
			if (hasSubItemAccess.Contains(SubItemAccessType.FullAccess)) {
				return;
			}
			else if (hasSubItemAccess.Contains(SubItemAccessType.OnlySelected) == false) {
				// Without FullAccess, some role must carry OnlySelected; an empty list, meaning no
				// role for the module, also throws.
				throw new InvalidOperationException("Aspon jeden SubItemAccessType musi 'OnlySelected' obsahovat! Jinak bych to okno vubec nemel moct otevrit.");
			}

			// Access is granted when at least one of the person's roles has a control-access row
			// for this module and item name.
			var hasAccess = ctx.rolecontrolaccesses
							.Where(rca => rca.modulename == containerName && rca.controlname == itemName)
							.Join(ctx.person_allroles.Where(par => par.personid == App.LoggedPersonId), rca => rca.roleid, par => par.roleid, (rca, par) => rca).Any();

			((IAccessControlledItem)sender).AccessGranted = hasAccess;
		}
	}
}
