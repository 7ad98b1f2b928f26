/*
 * Holds one message, whose type picks which of the notice, win or local fields are used. Each
 * message gets a unique id from a shared static counter. MessageDataChangedParam tells
 * data-changed listeners what changed and which message is new.
 */
using UnityEngine;

public enum MessageType
{
	None,
	NoticeBroadcast,
	WinMessage,
	Local,
	User,
	Sys,
}

public class MessageData
{
	public MessageType type;

	// notice
	public int id;
	public int an_userid;
	public string an_notice_info;

	// win message
	public string an_usernick;
	public string an_prizename;
	public string an_prize_type;
	public int ar_prize_counts;

	// local
	public string local_info;

	public MessageData()
	{
		uni_id = uni_id_counter++;
	}

	public int uni_id { get; private set; }
	private static int uni_id_counter = 0;

	public MessageData Clean4ReUse()
	{
		// A reused object takes the next id, so it is told apart from the message it held before;
		// returning this lets the call be chained.
		uni_id = uni_id_counter++;

		return this;
	}
}

public enum MessageDataChangedType
{
	Reset,
	Add,
	Update,
	Del,
	MessageListChanged,
	NewMessageAdded,
}

public class MessageDataChangedParam : DataChangedParam
{
	public MessageDataChangedType type;
	public MessageData new_msg;
}
