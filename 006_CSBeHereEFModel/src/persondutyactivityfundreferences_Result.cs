/*
 * Holds one result row of four values: a person duty id, an activity id, an optional reference
 * date and optional reference hours, each set through SetProperty. It implements no key
 * comparison, so no key-based equality is defined for these rows here.
 */
namespace CSBeHereEFModel
{
	using System;
	using Lantavex.Base;

	public class persondutyactivityfundreferences_Result : BaseModel 
	{
		#region Primitive Properties

		private int _persondutyid;
		private int _activityid;
		private System.Nullable<System.DateTime>  _refdate;
		private System.Nullable<decimal> _refhours;
		public int persondutyid
		{
			get
			{
				return _persondutyid;
			}
			set
			{
				this.SetProperty(ref _persondutyid, value, "persondutyid");
			}
		}
		public int activityid
		{
			get
			{
				return _activityid;
			}
			set
			{
				this.SetProperty(ref _activityid, value, "activityid");
			}
		}
		public System.Nullable<System.DateTime> refdate
		{
			get
			{
				return _refdate;
			}
			set
			{
				this.SetProperty(ref _refdate, value, "refdate");
			}
		}
		public System.Nullable<decimal> refhours
		{
			get
			{
				return _refhours;
			}
			set
			{
				this.SetProperty(ref _refhours, value, "refhours");
			}
		}

		#endregion
	}
}
