/// <summary>
/// Used internally to store the online state and room of a friend.
/// </summary>
public class FriendInfo
{
	
	// friends are created internally, so all of these are protected
	
	/// <summary>Name of the friend (used to identify)</summary>
	public string Name { get; protected internal set; }
	
	/// <summary>Indicates if the friend is currently online.</summary>
	public bool IsOnline { get; protected internal set; }

	/// <summary>The room name the friend is currently in.</summary>
	public string Room { get; protected internal set; }
	
	/// <summary>Is true when the friend is online and in a room.</summary>
	public bool IsInRoom
	{
		// An empty room name counts as not in a room, even while online.
		get { return this.IsOnline && !string.IsNullOrEmpty(this.Room); }
	}
	
	public override string ToString()
	{
		// Online friends outside a room show as "on master", for example "Name\t is: on master".
		return string.Format("{0}\t is: {1}", this.Name, this.IsOnline?(this.IsInRoom?"playing":"on master"):"offline");
	}
	
}
