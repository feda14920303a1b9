/*
 * Defines the PersonDayActivities module view, tagged with its module attribute, and the
 * PersonDayActivity row type. The constructor loads the XAML content, then passes its maingrid to
 * a new PersonDayActivitiesVM, which becomes the DataContext. A PersonDayActivity holds a person,
 * an activity, a day and hours, along with authorization, change and email details.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Lantavex.UI.Desktop;
using Lantavex.Base;
using Lantavex.Log;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Animation;
using CSBeHereEFModel;

namespace Csbehere.Modules.PersonDayActivities
{
    /// <summary>
    /// Interaction logic for PersonDayActivitiesV.xaml
    /// </summary>
    [PersonDayActivitiesModuleInfo]
    public partial class PersonDayActivitiesV : UserModule
    {
        public PersonDayActivitiesV()
        {
            InitializeComponent();
            // maingrid is assigned only inside InitializeComponent, so the view model must be
            // created after that call.
            DataContext = new PersonDayActivitiesVM(this.maingrid);
        }
    }

    class PersonDayActivity
    {
        public CSBeHereEFModel.person Person { get; set; }
        public CSBeHereEFModel.activity Activity { get; set; }
        public DateTime Day { get; set; }
        public double Hours { get; set; }
        public DateTime? LastAuthDate { get; set; }
        public string Authorizers { get; set; }
        public DateTime? LastChangeDate { get; set; }
        public string Email { get; set; }
    }
}
