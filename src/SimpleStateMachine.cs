/*
 * Keeps integer states, each with optional enter, exit and per-tick update callbacks. Init must
 * follow AddState for the start state; after that, ChangeState runs the old state's exit and then
 * the new state's enter, and Update drives the current state's update. Each state remembers
 * whether it has been entered before.
 */
using System;
using System.Collections.Generic;

public class SimpleStateMachine {

	private class StateData {
		public int state;
		public Action<bool, int, int> enter;
		public Action<int> update;
		public Action<bool, int, int> exit;
		/// <summary>
		/// Cleared on the first exit; calling AddState again on an existing key replaces the record
		/// and so resets this to true.
		/// </summary>
		public bool firsttime = true;
	}

	private Dictionary<int, StateData> datas = new Dictionary<int, StateData>();

	private int current;
	public int Current
	{
        get
        {
			return current;
        }
	}

	private Action<int> currentupdate;

	public void AddState(int state, Action<bool, int, int> enter = null, Action<bool, int, int> exit = null, Action<int> update = null) {
		if (datas.ContainsKey(state)) {
			datas[state] = new StateData {
				state = state,
				enter = enter,
				exit = exit,
				update = update
			};
		}
		else {
			datas.Add(state, new StateData {
				state = state,
				enter = enter,
				exit = exit,
				update = update
			});
		}
	}

	//首次调用enter
	public void Init(int initState) {
		int old = current;
		current = initState;
		currentupdate = datas[initState].update;
		if (null != datas[initState].enter)
		{
			// old is the previous value of current, which is 0 before any Init.
			datas[initState].enter(datas[initState].firsttime, old, initState);
		}
	}

	//调用该状态对应的exit、下个状态的enter
	public void ChangeState(int nextState) {
		bool pre_enter_firsttime = datas[current].firsttime;
		currentupdate = null;
		// Cleared before exit runs, so a self-transition enters with firsttime false, while exit
		// still receives the value that the visit began with.
		datas[current].firsttime = false;
		if (null != datas[current].exit) {
			datas[current].exit(pre_enter_firsttime, current, nextState);
		}
		int old = current;

		current = nextState;
		currentupdate = datas[nextState].update;
		if (datas[nextState].enter != null) {
			datas[nextState].enter(datas[nextState].firsttime, old, nextState);
		}
	}

	public void Update()
	{
		if(null != currentupdate)
		{
			currentupdate(current);
		}
	}


}
