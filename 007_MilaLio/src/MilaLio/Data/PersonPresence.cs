/*
 * Holds one attendance record for a person: either a pass presence with raw and rounded intervals,
 * pauses and a backing roundedpresence, or a block built from a vacation. Setting Interval or
 * RoundedInterval recomputes StartRounding and EndRounding, the segments cut off between the raw
 * and rounded bounds. Only Activity, Vacation and IsHighlighted raise PropertyChanged. The net
 * length methods intersect RoundedInterval with a window and subtract the pauses, but only when
 * the activity's presence mode allows it. The authorization helpers check the state and then
 * gather ids from the vacation or the basepresence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lantavex.Base;
using Lantavex.Base.Annotations;
using CSBeHereEFModel;
using Csbehere.Utils;
using MilaLio.Utils;

namespace MilaLio.Data
{
	public class PersonPresence : INotifyPropertyChanged, ICloneable
	{
		private activity _activity;
		private Interval _interval;
		private IEnumerable<simplefromtoactivity> _pauses;
		private vacation _vacation;
		private roundedpresence _presence;
		private Interval _roundedInterval;
		private bool isHighlighted;

		public activity? Activity
		{
			get { return _activity; }
			set
			{
				if (_activity != value)
				{
					_activity = value;
					OnPropertyChanged();
				}
			}
		}

		public area? Area { get; set; }

		public bool IsOpen { get; set; }

		/// <summary>
		/// Set only by the constructors; the parameterless one leaves it at Invalid.
		/// </summary>
		public AuthState AuthorizationState { get; private set; }

		public PresenceType Type { get; private set; }

		public bool IsAutoLeave { get; init; }

		public string DecoratedType
		{
			get
			{
				// HW shows nothing and SW shows "SW"; Edited and Block show ✓, ! or nothing
				// depending on AuthorizationState, and other combinations throw.
				string rtrn = Type switch
				{
					PresenceType.HW => "",
					PresenceType.SW => "SW",
					PresenceType.Edited or PresenceType.Block => AuthorizationState switch
					{
						AuthState.Authorized => "✓",
						AuthState.NotAuthorized => "!",
						AuthState.NotAuthorizable => "",
						_ => throw new Exception("not expected authorization state!")
					},
					_ => throw new Exception("Neznámý typ")
				};

				// The suffix follows any marker, so an authorized edited auto-leave presence shows
				// "✓A" and an SW one shows "SWA".
				if (IsAutoLeave)
					rtrn += "A";

				return rtrn;
			}
		}

		public Interval? Interval
		{
			get { return _interval; }
			set
			{
				// Rounding is recomputed only when RoundedInterval is already set. For example,
				// raw 7:52–16:10 with rounded 8:00–16:00 gives StartRounding 7:52–8:00 and
				// EndRounding 16:00–16:10.
				_interval = value;
				if (RoundedInterval != null)
				{
					StartRounding = new Interval(_interval.From, RoundedInterval.From);
					EndRounding = new Interval(RoundedInterval.To, Interval.To);
				}
			}
		}

		public IEnumerable<simplefromtoactivity>? Pauses
		{
			get { return _pauses; }
			set { _pauses = value; }
		}

		public vacation? Vacation
		{
			get { return _vacation; }
			set
			{
				if (_vacation != value)
				{
					_vacation = value;
					OnPropertyChanged();
				}
			}
		}

		public roundedpresence? Presence
		{
			get { return _presence; }
			set { _presence = value; }
		}

		public Interval? RoundedInterval
		{
			get { return _roundedInterval; }
			set
			{
				// _interval is read here, so Interval must be assigned before a non-null
				// RoundedInterval.
				_roundedInterval = value;
				if (RoundedInterval != null)
				{
					StartRounding = new Interval(_interval.From, RoundedInterval.From);
					EndRounding = new Interval(RoundedInterval.To, Interval.To);
				}
			}
		}

		public Interval? StartRounding { get; private set; }

		public Interval? EndRounding { get; private set; }

		public bool IsHighlighted
		{
			get { return isHighlighted; }
			set
			{
				if(isHighlighted != value)
				{
					isHighlighted = value;
					OnPropertyChanged();
				}
			}
		}

		public string? Note
		{
			get
			{
				// A block reads its note from the vacation; every other type reads it from the
				// basepresence, giving null when Presence is null.
				if (Type == PresenceType.Block)
					return _vacation?.note;
				else
					return _presence?.basepresence.note;
			}
		}

		/// <summary>
		/// IsPassPresenceAuthorizable returns false while the state is Invalid.
		/// </summary>
		public PersonPresence()
		{
			Type = PresenceType.Edited;
		}

		public PersonPresence(AuthState authstate, PresenceType presencetype)
		{
			AuthorizationState = authstate;
			Type = presencetype;
		}

		public PersonPresence(vacation vacation)
		{
			Type = PresenceType.Block;
			// A null vacation gives NotAuthorizable, a missing presauthid gives NotAuthorized, and
			// otherwise the state is Authorized.
			if (vacation == null)
				AuthorizationState = AuthState.NotAuthorizable;
			else if (vacation.presauthid == null)
				AuthorizationState = AuthState.NotAuthorized;
			else
				AuthorizationState = AuthState.Authorized;

			Vacation = vacation;
			// An empty pause list makes the length methods subtract nothing.
			Pauses = Enumerable.Empty<simplefromtoactivity>();
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = default)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public object Clone()
		{
			// MemberwiseClone shares activity, vacation, presence, pauses and PropertyChanged
			// subscribers with the original. The intervals are rebuilt through their setters,
			// Interval first, which also recomputes the rounding segments.
			var rtrn = (PersonPresence)MemberwiseClone();
			if (Interval != null)
				rtrn.Interval = new Interval(Interval.From, Interval.To);
			if (RoundedInterval != null)
				rtrn.RoundedInterval = new Interval(RoundedInterval.From, RoundedInterval.To);
			return rtrn;
		}

		/// <summary>
		/// typ průchodu je edited a není to presence z dnešního dne ještě otevřená
		/// a stav je neautorizován
		/// </summary>
		public bool IsPassPresenceAuthorizable()
		{
			return IsOpen == false && Type == PresenceType.Edited &&
			AuthorizationState == AuthState.NotAuthorized;
		}

		public IEnumerable<int> GetWorkTimeChangeIdsToAuthorize()
		{
			// Callers must first check IsPassPresenceAuthorizable; Presence is assumed non-null
			// after that.
			if (!IsPassPresenceAuthorizable())
				throw new InvalidOperationException("presence is not authorizable");

			return Presence!.basepresence.GetWtcidsToReallyAuthorize();
		}
		public bool CanByEditedBy(int? logedPersonId)
		{
			// A null logged-in id means there is no restriction, and no database query is made.
			if (logedPersonId == null)
				return true;

			// Opens a new context per call. Editing is allowed when the person may change others'
			// pass presences, or when the presence is their own, not yet authorized, and their
			// caneditownpresence flag is set.
			using (var context = new CSBeHereEFModel.CsbehereDbContext())
				return context.CanPersonChangePassPresenceOfOtherPerson(logedPersonId, Presence!.personid)
					|| AuthorizationState != AuthState.Authorized && Presence.personid == logedPersonId
					&& context.persons.Find(logedPersonId)!.caneditownpresence;

		}

		public TimeSpan GetNetIncludedLengthInInterval(Interval i)
		{
			// Example: rounded 8:00–16:00, window 12:00–24:00 and a 12:00–12:30 pause give 4h −
			// 0.5h = 3.5h. Null pauses subtract zero.
			if (Activity != null && Activity.presencemode.ToBeIncluded())
			{
				var grossLength = RoundedInterval.Intersect(i).Length;
				var pausesLength = Pauses?.Sum(p => p.Intersect(i).Length) ?? TimeSpan.Zero;

				return grossLength - pausesLength;
			}
			return TimeSpan.Zero;
		}

		public TimeSpan GetNetProcessedLengthInInterval(Interval i)
		{
			// The same calculation as the included length, but gated by ToBeProcessed instead of
			// ToBeIncluded.
			if (Activity != null && Activity.presencemode.ToBeProcessed())
			{
				var grossLength = RoundedInterval.Intersect(i).Length;
				var pausesLength = Pauses?.Sum(p => p.Intersect(i).Length) ?? TimeSpan.Zero;

				return grossLength - pausesLength;
			}
			return TimeSpan.Zero;
		}

		public IEnumerable<int> GetPresAuthIds()
		{
			// Lazily yields the vacation's presauth id first, then the basepresence ids; it yields
			// nothing when neither is present.
			if (Vacation?.presauth is not null)
				yield return Vacation.presauth.presauthid;

			if (Presence?.basepresence?.presauthids is not null)
				foreach (var id in Presence.basepresence.presauthids)
					yield return id;
		}

		public DateTime? GetVacationChangeDate() => Vacation?.lastchangedatat;

		/// <summary>
		/// Returns an empty sequence when the presence, its basepresence or the id list is missing.
		/// </summary>
		public IEnumerable<int> GetWorkTimeChangeIds() => Presence?.basepresence?.worktimechangeids ?? Enumerable.Empty<int>();
	}
}
