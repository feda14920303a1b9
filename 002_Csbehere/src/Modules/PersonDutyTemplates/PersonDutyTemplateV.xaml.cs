/*
 * Provides the editor view and view model for one duty template. The view model loads the week and
 * advanced schedules once from dbctx for the combo box. It keeps a meal-ticket switch that mirrors
 * whether mealticketafterhours has a value. It adds a button that opens the write-through dialog
 * for saved templates. It extends the base validation with range checks on the meal-ticket hours.
 */
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Csbehere.Modules.PersonDutyTemplates
{
    /// <summary>
    /// Interaction logic for PersonDutyTemplateV.xaml
    /// </summary>
    public partial class PersonDutyTemplateV
    {
        public PersonDutyTemplateV()
        {
            InitializeComponent();
        }
    }

    class PersonDutyTemplateVM : ItemVMBase<persondutytemplate>
    {
        //ComboBox Items - naplnit v konstruktoru
        private ICollection<weekschedule> weekschedules;

        private ICollection<advancedschedule> advancedschedules;

        /// <summary>
        /// The tab caption reads CurrentItem, so a current item must be set before the tab title is
        /// requested.
        /// </summary>
        public override string TabTitle => $"{Properties.Labels.SablonaUvazku}: {CurrentItem.name}";

        #region Bindable Properties

        /// <summary>
        /// Both lists are read once, when the view model is created, and sorted by name. Schedules
        /// added elsewhere later do not appear until a new view model is built.
        /// </summary>
        public PersonDutyTemplateVM()
        {
            //nacteni tydennich rozvrhu
            weekschedules = dbctx.weekschedules.OrderBy(ws => ws.name).ToList();

            //nacteni pokrocilych rozvrhu
            advancedschedules = dbctx.advancedschedules.OrderBy(advs => advs.name).ToList();
        }

        /// <summary>
        /// Yields one wrapper per week schedule, then one per advanced schedule, then one wrapper
        /// with neither set. The wrappers are created anew on every read of the property.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WeekOrAdvancedSchedule> WeekOrAdvancedSchedules
            => weekschedules.Select(ws => new WeekOrAdvancedSchedule() { week = ws })
               .Union(advancedschedules.Select(advs => new WeekOrAdvancedSchedule() { advanced = advs })
               .Union(new[] { new WeekOrAdvancedSchedule() }));
        #endregion Bindable Data

        protected override void CreateContextButtons(List<ButtonData> list)
        {
            base.CreateContextButtons(list);
            //Zapis do nekolika personalu
            list.Add(
                   new ButtonData()
                   {
                       Command = new RelayCommand(() => WriteThrough(), () => !IsNew),
                       Label = Properties.Labels.Propsat,
                       Drawing = (System.Windows.Media.Drawing)Application.Current.FindResource("_010_blogDrawingGroup"),
                   });
        }

        /// <summary>
        /// Opens the modal write-through dialog for the template being edited; whether anything is
        /// applied is decided inside the dialog.
        /// </summary>
        private void WriteThrough()
        {
            PersonDutyWriteThroughV pdv = new PersonDutyWriteThroughV();
            pdv.Execute(CurrentItem);
        }

        private bool _mealticketactive;

        /// <summary>
        /// Switching off clears mealticketafterhours, so entered hours are discarded; switching
        /// back on does not restore them.
        /// </summary>
        public bool mealticketactive
        {
            get => _mealticketactive;
            set
            {
                _mealticketactive = value;
                if (!_mealticketactive)
                    CurrentItem.mealticketafterhours = null;
                RaisePropertyChanged(nameof(mealticketactive));
            }
        }

        protected override void DoSetCurrentItem(persondutytemplate value)
        {
            base.DoSetCurrentItem(value);
            //tady se nacte, stejne tak se to nastavi na false/true
            _mealticketactive = (value.mealticketafterhours is decimal);
        }

        /// <summary>
        /// Base rules run first. When the switch is on, the hours must be present and lie strictly
        /// between 0 and 100. For example, 8.5 passes, while 0 and 100 are each rejected with their
        /// own message. When the switch is off, the hours are not checked.
        /// </summary>
        protected override bool Validate()
        {
            if (!base.Validate())
                return false;

            if (mealticketactive)
            {
                if (!CurrentItem.mealticketafterhours.HasValue)
                {
                    System.Windows.MessageBox.Show(Properties.Labels.ChybiHodinuUStravenek);
                    return false;
                }
                else if (CurrentItem.mealticketafterhours.Value >= 100)
                {
                    System.Windows.MessageBox.Show(Properties.Labels.HodinyUStravenekMocVysoke);
                    return false;
                }
                else if (CurrentItem.mealticketafterhours.Value <= 0M)
                {
                    System.Windows.MessageBox.Show(Properties.Labels.HodinyUStravenekMusiBytKladne);
                    return false;
                }
            }
            return true;
        }
    }
}
