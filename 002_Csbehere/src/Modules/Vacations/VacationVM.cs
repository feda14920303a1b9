using Csbehere.Properties;
using CSBeHereEFModel;
using MilaLio.Const;
using MilaLio.Modules;
using System;
using System.Windows;

namespace Csbehere.Modules.Vacations
{
    /// <summary>
    /// The desktop vacation dialog over VacationBase; the caller saves through SaveChangesAndCheckOverlap.
    /// </summary>
    public class VacationVM : VacationBase
    {
        public VacationVM(CsbehereDbContext ctx, person person, DateTime from, DateTime to) : base(ctx, person, from, to)
        {
            LoggedPersonId = App.LoggedPersonId;
        }

        public VacationVM(vacation vacation, CsbehereDbContext ctx) : base(vacation, ctx)
        {
            LoggedPersonId = App.LoggedPersonId;
        }

        public VacationType Type { get => vtype; set => vtype = value; }

        public Array Types => Enum.GetValues(typeof(VacationType));

        public Array Fractions => Enum.GetValues(typeof(DayPart));

        protected override bool EnsureRightsOK()
        {
            if (base.EnsureRightsOK())
                return true;
            MessageBox.Show("Nemáte oprávnění k úpravám blokové prezence této osoby.");
            return false;
        }

        protected override bool ShowDialog() => new VacationV { DataContext = this, Owner = Application.Current.MainWindow }.ShowDialog() == true;

        /// <summary>
        /// Saves in a transaction that is committed only when the person's vacations don't overlap.
        /// </summary>
        public bool SaveChangesAndCheckOverlap()
        {
            using (var transaction = _ctx.BeginTransaction())
            {
                _ctx.SaveChanges();
                if (!editedPerson.VacationsOverlap(_ctx))
                {
                    transaction.Commit();
                    return true;
                }
            }
            MessageBox.Show(Labels.NelzeUlozitDovolenouPrekryv, Labels.ChybaUkladaniDovolenych);
            return false;
        }
    }
}
