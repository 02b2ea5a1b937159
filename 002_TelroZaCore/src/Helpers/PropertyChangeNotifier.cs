/*
 * Tracks changed property names and raises PropertyChanged for them in batches on the supplied
 * dispatcher, at most once per 150 ms window. SetProperty stores a new value, marks its name and
 * up to five related names in ComponentUpdateList, then calls NotifyBindings. NotifyBindings
 * either defers through a one-shot timer, or collects every marked name, clears the marks and
 * raises the events through CoreDispatcher.BeginInvoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelroZa.Core.Helpers;

public class PropertyChangeNotifier : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;
	protected void NotifyPropertyChanged(string propName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
	}

	public PropertyChangeNotifier(ICoreDispatcher coreDispatcher)
	{
		UpdateDispatcher(coreDispatcher);
	}

	public void UpdateDispatcher(ICoreDispatcher coreDispatcher)
	{
		CoreDispatcher = coreDispatcher;
	}

	private int translation;
	public int Translation { get => translation; set => SetProperty(ref translation, value); }

	protected ICoreDispatcher CoreDispatcher;
	protected ComponentUpdateList ComponentUpdateList = new ComponentUpdateList();

	// Setup for delaying notifications when changes arrive in quick succession
	DateTime LastMessageReceived = DateTime.Now;

	double MessageInterval;
	bool pendingNotifications = false;
	System.Threading.Timer flushTimer;
	/// <summary>
	/// name1 to name5 are extra names marked along with the caller's own, and empty ones are
	/// skipped. A call with an unchanged value still flushes when marks are pending.
	/// </summary>
	protected bool SetProperty<T>(ref T field, T value,
		string name1 = "",
		string name2 = "",
		string name3 = "",
		string name4 = "",
		string name5 = "",
		[CallerMemberName] string name = ""
		)
	{
		bool isDifferent = false;
		if (field is not null && value is not null && value is IList)
		{
			var list1 = (IList)field;
			var list2 = (IList)value;

			isDifferent = list1.Count != list2.Count;

			if (!isDifferent)
			{
				for (var i = 0; i < list1.Count; i++)
				{
					isDifferent = list1[i] != list2[i];
					if (isDifferent)
						break;
				}
			}
		}
		else
			isDifferent = !EqualityComparer<T>.Default.Equals(field, value);

		if (isDifferent)
		{
			field = value;

			if (name1 != string.Empty)
				ComponentUpdateList.NeedsUpdate(name1);

			if (name2 != string.Empty)
				ComponentUpdateList.NeedsUpdate(name2);
			if (name3 != string.Empty)
				ComponentUpdateList.NeedsUpdate(name3);

			if (name4 != string.Empty)
				ComponentUpdateList.NeedsUpdate(name4);

			if (name5 != string.Empty)
				ComponentUpdateList.NeedsUpdate(name5);

			ComponentUpdateList.NeedsUpdate(name);
		}

		if (isDifferent || pendingNotifications)
			NotifyBindings();

		return isDifferent;
	}

	void NotifyBindings()
	{
		MessageInterval = DateTime.Now.Subtract(LastMessageReceived).TotalMilliseconds;
		// Within 150 ms of the last batch, names stay marked until the window ends or the next
		// SetProperty call after it. For example, a change at 100 ms waits, and one at 160 ms sends both.
		if (MessageInterval < 150)
		{
			pendingNotifications = true;
			// The timer is created once and reused. Its callback goes back through the dispatcher
			// and flushes only if marks are still pending.
			flushTimer ??= new System.Threading.Timer(_ =>
			{
				CoreDispatcher?.BeginInvoke(new Action(() =>
				{
					if (pendingNotifications)
						NotifyBindings();
				}));
			});
			// The timer fires once, just past the end of the window. For an interval of 100 ms it
			// waits 150 - 100 + 1 = 51 ms.
			flushTimer.Change(TimeSpan.FromMilliseconds(150 - MessageInterval + 1), System.Threading.Timeout.InfiniteTimeSpan);
			return;
		}

		pendingNotifications = false;
		LastMessageReceived = DateTime.Now;

		PropertyChangedEventHandler notifyEvent = PropertyChanged;
		// Without a subscriber or a dispatcher the marks stay set, and a later flush sends them.
		if (notifyEvent != null && CoreDispatcher != null)
		{
			// Names are copied into a local list before dispatch, so marks set after this point
			// wait for the next batch.
			List<string> bindingsToNotify = new List<string>();
			foreach (ComponentUpdate binding in ComponentUpdateList)
			{
				if (binding.NeedsUpdate)
				{
					binding.NeedsUpdate = false;
					bindingsToNotify.Add(binding.Name);
				}
			}
			CoreDispatcher.BeginInvoke(new Action(() =>
			{
				foreach (var strName in bindingsToNotify)
				{
					notifyEvent(this, new PropertyChangedEventArgs(strName));
				}
			}));
		}
	}
}
