/*
 * Keeps the player's task list, fetched from a web API, both as a list in display order and as a
 * dictionary for lookup by id, and reports changes through TriggerDataChanged. UpdateTaskList
 * replaces both collections from the server response via Json2Task, which also derives each joined
 * task's join and deadline times. JoinTask sends a join request and refreshes one task in place. A
 * coroutine loop rechecks one task's state per tick and reports transitions. Fake tasks built
 * locally carry the debug flag, which JoinTask then handles without a network call.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tasks : DataManager<Tasks, TaskDataChangedParam>
{
	/// <summary>
	/// Display order; holds the same Task objects as task_dic, so a task edited through either is
	/// seen in both.
	/// </summary>
	public List<Task> task_list;

	private Dictionary<int, Task> task_dic;

	/// <summary>
	/// Round-robin index into task_list for the state loop; it is reduced modulo the list length
	/// before each use, so it stays valid when the list shrinks.
	/// </summary>
	private int update_task_state_counter;

	/// <summary>
	/// Handle of the running state loop, or null when none runs; it keeps a second loop from
	/// starting.
	/// </summary>
	private Coroutine cor_loop;

	/// <summary>
	/// Ids handed out to fake tasks, rising by one per task; static and untouched by ReSet, so they
	/// keep rising after a reset.
	/// </summary>
	private static int test_task_id_counter = 2000000000;

	private static string info1 = "6个记忆被放逐到异世界的灵魂命最一线，三个各怀兔胎的神秘人让记忆启变得更加扑朔迷自。唯一希望寄托在穿越空间来到现实世界的【仲丘】身上……\n时间仅剩下3小时，他必须在3小时内找到并重启那个记忆才能拯救那些即将流失殆尽的生命。而仲丘在平行世界穿越时，被几个不明来历的人袭，身受重伤的他虽然已经成功来到现实世界，但是却也已经开始透支生命，步履艰难。爱人、亲人、挚友、恩师哪一个都不能放弃……";

	private static string info2 = "6个记忆被放逐到异世界的灵魂命最一线，三个各怀兔胎的神秘人让记忆启变得更加扑朔迷自。唯一希望寄托在穿越空间来到现实世界的【仲丘】身上……\n时间仅剩下3小时，他必须在3小时内找到并重启那个记忆才能拯救那些即将流失殆尽的生命。而仲丘在平行世界穿越时，被几个不明来历的人袭，身受重伤的他虽然已经成功来到现实世界，但是却也已经开始透支生命，步履艰难。爱人、亲人、挚友、恩师哪一个都不能放弃……\n当他即将失去愈识的爪后一刻，有一个脚步声由远及近，最终停止在他身边。Da ... Da … Da … Da …\n6个记忆被放逐到异世界的灵魂命最一线，三个各怀兔胎的神秘人让记忆启变得更加扑朔迷自。唯一希望寄托在穿越空间来到现实世界的【仲丘】身上……";

	private static int test_sub_task_id_counter = 2000000000;

	/// <summary>
	/// Set on any server reply, whichever result code it carries; only ReSet clears it.
	/// </summary>
	public bool GetTasksSuccessOnce
	{
		get;
		private set;
	}

	/// <summary>
	/// Cleared at the start of every list request and set again only when the server replies, so it
	/// stays false after a transport error.
	/// </summary>
	public bool GetTasksSuccess
	{
		get;
		private set;
	}

	protected override void Awake()
	{
		base.Awake();
		ReSet();
	}

	/// <summary>
	/// Replaces the collections instead of clearing them, so a list obtained earlier keeps its
	/// contents.
	/// </summary>
	public void ReSet()
	{
		GetTasksSuccessOnce = false;
		GetTasksSuccess = false;
		task_list = new List<Task>();
		task_dic = new Dictionary<int, Task>();
	}

	public void SortTaskList4Display()
	{
		// Orders by the numeric value of TaskState, ascending; List.Sort is not stable, so tasks
		// with equal state may swap places.
		task_list.Sort((a, b) => a.state.CompareTo(b.state));
	}

	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public Task GetTask(int task_id)
	{
		if (task_dic.ContainsKey(task_id))
		{
			return task_dic[task_id];
		}
		return null;
	}

	public Coroutine UpdateTaskList(bool pop_error)
	{
		return StartCoroutine(RunUpdateTaskList(pop_error));
	}

	private IEnumerator RunUpdateTaskList(bool pop_error)
	{
		GetTasksSuccess = false;
		WaitWebAPI api = new WaitWebAPI("UpdateTaskList", Constants.api_gettasklist, true);
		api.AddField("userid", MonoSingleton<Player>.Instance.user_id);
		api.AddFieldTimeStamp();
		api.AddFieldSign();
		yield return api.Start();
		if (api.success)
		{
			// Both 1000 and 1013 are taken as a usable list.
			if (api.code == 1000 || api.code == 1013)
			{
				DateTime now = DateTime.Now;
				// New collections are swapped in only after every entry is parsed, so a failure
				// part way through keeps the old list; a duplicate id makes Dictionary.Add throw
				// and ends the coroutine here.
				List<Task> new_list = new List<Task>();
				Dictionary<int, Task> new_dic = new Dictionary<int, Task>();
				int valid_count = 0;
				for (int i = 0; i < api.data.Count; i++)
				{
					JsonData jsd = api.data[i];
					Task task = new Task();
					Json2Task(task, jsd);
					// Every task in the batch is judged against the same timestamp.
					task.CheckState(now);
					new_list.Add(task);
					new_dic.Add(task.id, task);
					valid_count++;
				}
				task_list = new_list;
				task_dic = new_dic;
				SortTaskList4Display();
				UILog.Log("获取剧本列表成功", string.Format("有效数据{0}/{1}个", valid_count, api.data.Count));
				GetTasksSuccessOnce = true;
				GetTasksSuccess = true;
				TaskDataChangedParam param = new TaskDataChangedParam();
				param.ev = TaskDataChangedEv.UpdateList;
				TriggerDataChanged(param);
			}
			else
			{
				// Any other code still counts as a reply: both flags are set and the old list is
				// kept, but no change event is raised.
				UILog.Log("获取剧本列表失败", api.msg, api.code);
				GetTasksSuccessOnce = true;
				GetTasksSuccess = true;
			}
		}
		else
		{
			UILog.Log("获取剧本列表出错", api.error);
			// A popup appears only when the caller asked for one; either way the flags keep the
			// values set at the start.
			if (pop_error)
			{
				App.PopOK("获取剧本列表出错：" + api.error);
			}
		}
	}

	/// <summary>
	/// Fills an existing Task from one JSON entry. Keys read with the indexer are required, while
	/// GetInt and GetString fall back to the default given. at_startdate and at_enddate are reset
	/// to empty on every call.
	/// </summary>
	public void Json2Task(Task t, JsonData childjsd)
	{
		t.id = childjsd["id"].AsInt();
		t.at_name = childjsd["at_name"].AsString();
		t.at_pic = childjsd["at_pic"].AsString();
		t.at_info = childjsd["at_info"].AsString();
		t.at_startdate = string.Empty;
		t.at_enddate = string.Empty;
		t.joining = childjsd["joining"].AsInt();
		t.at_hours = childjsd.GetInt("at_hours", 0);
		t.start_date = childjsd.GetString("start_date", string.Empty);
		t.at_minimum = childjsd.GetInt("at_minimum", 0);
		t.at_completedcounts = childjsd.GetInt("at_completedcounts", 0);
		t.at_failcounts = childjsd.GetInt("at_failcounts", 0);
		t.at_adpic = childjsd.GetString("at_adpic", string.Empty);
		t.at_media = childjsd.GetString("at_media", string.Empty);
		t.at_audio_url = childjsd.GetString("at_audio_url", string.Empty);
		JsonData subtask_data = childjsd.TryChildStr2Array("subtask");
		if (t.subtask == null)
		{
			t.subtask = new List<SubTask>();
		}
		// When TryChildStr2Array yields null, the list is emptied but the list object is kept.
		if (subtask_data == null)
		{
			t.subtask.Clear();
		}
		else
		{
			// SubTask objects are reused by position: with 3 existing subtasks and 2 in the JSON,
			// the first two are overwritten and the third is removed; with 1 existing and 3 in the
			// JSON, two new ones are appended.
			int idx = 0;
			subtask_data.ForEach(delegate(JsonData jsd)
			{
				if (idx >= t.subtask.Count)
				{
					t.subtask.Add(new SubTask());
				}
				SubTask subtask = t.subtask[idx];
				subtask.id = jsd["id"].AsInt();
				subtask.ats_pstoreid = jsd["ats_pstoreid"].AsInt();
				subtask.ats_distance = jsd.GetInt("ats_distance", 0);
				subtask.joining = jsd.TryInt("joining", 0);
				subtask.ats_name = jsd["ats_name"].AsString();
				subtask.ats_pic = jsd["ats_pic"].AsString();
				subtask.ats_lastchapter = jsd["ats_lastchapter"].AsBool();
				subtask.ats_audio_url = jsd.GetString("ats_audio_url", string.Empty);
				idx++;
			});
			if (idx < t.subtask.Count)
			{
				t.subtask.RemoveRange(idx, t.subtask.Count - idx);
			}
		}
		JsonData prize_data = childjsd.TryChildStr2Array("prize");
		if (t.prize == null)
		{
			t.prize = new List<TaskPrize>();
		}
		if (prize_data == null)
		{
			t.prize.Clear();
		}
		else
		{
			// Same in-place reuse and trimming as for the subtasks.
			int idx2 = 0;
			prize_data.ForEach(delegate(JsonData jsd)
			{
				if (idx2 >= t.prize.Count)
				{
					t.prize.Add(new TaskPrize());
				}
				TaskPrize prize = t.prize[idx2];
				prize.id = jsd["id"].AsInt();
				prize.atp_type = jsd["atp_type"].AsInt();
				prize.atp_name = jsd["atp_name"].AsString();
				prize.atp_money = jsd["atp_money"].AsDouble();
				prize.atp_counts = jsd["atp_counts"].AsInt();
				prize.atp_pic = jsd["atp_pic"].AsString();
				idx2++;
			});
			if (idx2 < t.prize.Count)
			{
				t.prize.RemoveRange(idx2, t.prize.Count - idx2);
			}
		}
		// Only joined tasks get time fields; an empty start_date is logged and replaced with the
		// current minute so that parsing can go ahead.
		if (0 < t.joining)
		{
			if (string.IsNullOrEmpty(t.start_date))
			{
				UILog.Log("已领取剧本数据字段start_date为空不合法", t.id, t.at_name);
				t.start_date = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
			}
			t.join_date = App.str2date(t.start_date);
			if (0 < t.at_hours)
			{
				// at_hours is added as minutes: 180 with a join at 10:00 gives a deadline of
				// 13:00. Zero leaves out_time_date unchanged.
				t.out_time_date = t.join_date.AddMinutes(t.at_hours);
			}
		}
	}

	/// <summary>
	/// Appends one fake task for each of four states to the current collections without replacing
	/// them, and only when at least one tenant is loaded, since fake subtasks pick a tenant.
	/// </summary>
	public void DebugCreTestTasks()
	{
		if (MonoSingleton<Tenants>.Instance.tenants.List.Count != 0)
		{
			DateTime now = DateTime.Now;
			string startdate_2 = now.ToString("yyyy/MM/dd") + " 00:00";
			string enddate_2 = now.ToString("yyyy/MM/dd") + " 23:59";
			// One hour ago; used as the join time for fake tasks that are in progress or timed
			// out.
			string small_time = now.AddMinutes(-60.0).ToString("yyyy/MM/dd HH:mm");
			List<TaskState> source = new List<TaskState>
			{
				TaskState.NotStart,
				TaskState.OnTheWay,
				TaskState.Finished,
				TaskState.OutTime
			};
			foreach (TaskState state in source)
			{
				Task task = new Task();
				task.debug = true;
				task.id = test_task_id_counter++;
				task.at_pic = string.Empty;
				task.at_info = ((UnityEngine.Random.Range(0, 2) != 0) ? info2 : info1);
				task.subtask = new List<SubTask>();
				Enumerable.Range(1, 3).ToList().ForEach(delegate
				{
					SubTask item = DebugCreTestSubTask();
					task.subtask.Add(item);
				});
				task.prize = new List<TaskPrize>();
				Enumerable.Range(1, 3).ToList().ForEach(delegate(int idx)
				{
					TaskPrize item = new TaskPrize
					{
						id = idx,
						atp_type = 2,
						atp_name = "假奖励数据" + idx,
						atp_money = 50.0,
						atp_counts = 1,
						atp_pic = ((UnityEngine.Random.Range(0, 2) != 0) ? "https://img.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png" : string.Empty)
					};
					task.prize.Add(item);
				});
				// A deadline of 180 minutes or none, picked at random; the OutTime case overrides
				// it.
				task.at_hours = ((UnityEngine.Random.Range(0, 2) == 0) ? 180 : 0);
				task.at_minimum = 0;
				task.at_completedcounts = 0;
				task.at_failcounts = 0;
				task.at_adpic = string.Empty;
				task.at_media = UnityEngine.Random.Range(0, 3).ToString();
				task.at_audio_url = ((UnityEngine.Random.Range(0, 2) == 0) ? "https://img.example/20210401/f310d07c-b123-47ff-886d-38696f0ed411.mp3" : string.Empty);
				switch (state)
				{
				case TaskState.NotStart:
					task.at_name = "假未开始剧本";
					task.at_startdate = startdate_2;
					task.at_enddate = enddate_2;
					task.joining = 0;
					task.start_date = string.Empty;
					// Fake not-started tasks have no subtasks, whatever was generated above.
					task.subtask.Clear();
					break;
				case TaskState.OnTheWay:
					task.at_name = "假进行中剧本";
					task.at_startdate = startdate_2;
					task.at_enddate = enddate_2;
					task.joining = 1;
					task.start_date = small_time;
					task.subtask.ForEach(delegate(SubTask sub)
					{
						sub.joining = 1;
						sub.ats_lastchapter = false;
					});
					task.LastSubTask().ats_lastchapter = (0 == UnityEngine.Random.Range(0, 2));
					// In progress: every subtask is joined except the last one.
					task.LastSubTask().joining = 0;
					break;
				case TaskState.Finished:
					task.at_name = "假已完成剧本";
					task.at_startdate = startdate_2;
					task.at_enddate = enddate_2;
					task.joining = 1;
					task.start_date = startdate_2;
					task.subtask.ForEach(delegate(SubTask sub)
					{
						sub.joining = 1;
						sub.ats_lastchapter = false;
					});
					task.LastSubTask().ats_lastchapter = true;
					break;
				case TaskState.OutTime:
					task.at_name = "假已超时剧本";
					task.at_startdate = startdate_2;
					task.at_enddate = enddate_2;
					task.joining = 1;
					task.start_date = small_time;
					// 30 minutes after a join 60 minutes ago puts the deadline 30 minutes before
					// now.
					task.at_hours = 30;
					task.subtask.ForEach(delegate(SubTask sub)
					{
						sub.joining = 1;
						sub.ats_lastchapter = false;
					});
					task.LastSubTask().ats_lastchapter = (0 == UnityEngine.Random.Range(0, 2));
					task.LastSubTask().joining = 0;
					break;
				}
				// Repeats the time derivation at the end of Json2Task, which fake tasks never go
				// through.
				if (0 < task.joining)
				{
					task.join_date = App.str2date(task.start_date);
					if (0 < task.at_hours)
					{
						task.out_time_date = task.join_date.AddMinutes(task.at_hours);
					}
				}
				task.CheckState(now);
				task_list.Add(task);
				// Fake ids don't collide with one another, but Add throws if a server task already
				// holds the same id.
				task_dic.Add(task.id, task);
			}
			SortTaskList4Display();
			TaskDataChangedParam task_data_changed_param = new TaskDataChangedParam();
			task_data_changed_param.ev = TaskDataChangedEv.UpdateList;
			TriggerDataChanged(task_data_changed_param);
		}
	}

	public SubTask DebugCreTestSubTask()
	{
		SubTask subtask = new SubTask();
		subtask.id = test_sub_task_id_counter++;
		subtask.ats_pstoreid = MonoSingleton<Tenants>.Instance.GetRandomTenant(1);
		subtask.ats_distance = UnityEngine.Random.Range(30, 100);
		subtask.joining = 0;
		subtask.ats_name = "假章节" + subtask.id;
		subtask.ats_pic = string.Empty;
		subtask.ats_lastchapter = (0 == UnityEngine.Random.Range(0, 2));
		subtask.ats_audio_url = ((UnityEngine.Random.Range(0, 2) == 0) ? "https://img.example/20201019/1e297fc7-d4dd-4b77-8f05-b49f2065ad45.mp3" : string.Empty);
		return subtask;
	}

	/// <summary>
	/// Does nothing for guest players or when a loop is already running; CheckGuest is told not to
	/// show tips.
	/// </summary>
	public void StartUpdateTasksStateLoop()
	{
		UILog.Log("StartUpdateTasksStateLoop");
		if (!MonoSingleton<Player>.Instance.CheckGuest(show_tips: false) && cor_loop == null)
		{
			cor_loop = StartCoroutine(RunUpdateTasksStateLoop());
		}
	}

	public void StopUpdateTasksStateLoop()
	{
		UILog.Log("StopUpdateTasksStateLoop");
		// Guests are skipped here too, matching the start condition.
		if (!MonoSingleton<Player>.Instance.CheckGuest(show_tips: false) && cor_loop != null)
		{
			StopCoroutine(cor_loop);
			cor_loop = null;
		}
	}

	/// <summary>
	/// Checks one task per 0.05 s tick in turn, so with 4 tasks each one is rechecked about every
	/// 0.2 s. The loop never ends by itself and runs until StopUpdateTasksStateLoop stops it.
	/// </summary>
	private IEnumerator RunUpdateTasksStateLoop()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.05f);
			if (task_list.Count != 0)
			{
				// Wraps the index in case the list was replaced with a shorter one; with 3 tasks,
				// a counter of 5 becomes 2.
				update_task_state_counter %= task_list.Count;
				Task task_i = task_list[update_task_state_counter];
				TaskState before_state = task_i.state;
				task_i.CheckState(DateTime.Now);
				if (before_state != task_i.state)
				{
					if (task_i.state == TaskState.OutTime)
					{
						// A move into OutTime counts one failure locally; the count is not sent
						// anywhere here.
						task_i.at_failcounts++;
					}
					TaskDataChangedParam param = new TaskDataChangedParam();
					param.ev = TaskDataChangedEv.UpdateOne;
					param.task_id = task_i.id;
					MonoSingleton<Tasks>.Instance.TriggerDataChanged(param);
				}
				update_task_state_counter++;
			}
		}
	}

	public Coroutine JoinTask(int task_id)
	{
		return StartCoroutine(RunJoinTask(task_id));
	}

	/// <summary>
	/// task_id must name a known task, since its fields are read with no null check.
	/// </summary>
	private IEnumerator RunJoinTask(int task_id)
	{
		Task task = MonoSingleton<Tasks>.Instance.GetTask(task_id);
		WaitWebAPI api = new WaitWebAPI("JoinTask", Constants.api_jointask, true);
		api.AddField("userid", MonoSingleton<Player>.Instance.user_id);
		api.AddField("tid", task_id);
		api.AddFieldTimeStamp();
		api.AddFieldSign();
		App.ShowHideNetLoading(show: true);
		// Fake tasks skip the request and act as if a 1000 reply arrived after 0.1 s.
		if (task.debug)
		{
			yield return new WaitForSeconds(0.1f);
			api.code = 1000;
			api.success = true;
		}
		else
		{
			yield return api.Start();
		}
		// The loading overlay is hidden before any popup is shown.
		App.ShowHideNetLoading(show: false);
		if (api.success)
		{
			if (api.code == 1000)
			{
				if (task.debug)
				{
					// Fake join: starts now with one fresh fake subtask and derives the times the
					// same way Json2Task does.
					task.joining = 1;
					task.start_date = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
					if (task.subtask == null)
					{
						task.subtask = new List<SubTask>();
					}
					task.subtask.Clear();
					SubTask subtask = DebugCreTestSubTask();
					task.subtask.Add(subtask);
					task.join_date = App.str2date(task.start_date);
					if (0 < task.at_hours)
					{
						task.out_time_date = task.join_date.AddMinutes(task.at_hours);
					}
				}
				else
				{
					// The first returned entry is parsed into the same Task object, so references
					// held in task_list and task_dic stay valid; an id mismatch is only logged and
					// the entry is applied anyway.
					JsonData jsd = api.data[0];
					if (task.id != jsd["id"].AsInt())
					{
						UILog.Log("接口数据不合法: 领取剧本接口返回的剧本ID和传入ID不一致");
					}
					Json2Task(task, jsd);
				}
				task.CheckState(DateTime.Now);
				// Sorted again because CheckState may have moved the task to another state.
				SortTaskList4Display();
				UILog.Log("开启剧本成功", task_id);
				App.PopTip("开启剧本成功");
				TaskDataChangedParam param = new TaskDataChangedParam();
				param.ev = TaskDataChangedEv.UpdateOne;
				param.task_id = task_id;
				MonoSingleton<Tasks>.Instance.TriggerDataChanged(param);
			}
			else
			{
				UILog.Log("开启剧本失败", api.msg, api.code);
				App.PopOK(api.msg);
			}
		}
		else
		{
			UILog.Log("开启剧本出错", api.error);
			App.PopOK(api.error);
		}
	}
}
