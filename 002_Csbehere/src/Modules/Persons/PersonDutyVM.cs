using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CSBeHereEFModel;

namespace Csbehere.Modules.Persons
{
    /// <summary>
    /// A person's duties as a list the view follows; adding or removing one changes the person's duties.
    /// </summary>
    public class PersonDutyVM
    {
        public PersonDutyVM(person person)
        {
            Duties = new ObservableCollection<personduty>(person.personduties.OrderBy(pd => pd.fromdate));
            Duties.CollectionChanged += (s, e) =>
            {
                foreach (personduty pd in e.OldItems ?? new personduty[0])
                    person.personduties.Remove(pd);
                foreach (personduty pd in e.NewItems ?? new personduty[0])
                    person.personduties.Add(pd);
                ItemChangedFlag = true;
            };
        }

        public ObservableCollection<personduty> Duties { get; }

        public bool ItemChangedFlag { get; set; }
    }
}
