namespace Configuration.Amqp
{
	/// <summary>
	/// The first octet of every frame (the Constants.frame_* values).
	/// </summary>
	public enum FrameType : byte
	{
		Method = Constants.frame_method,
		Header = Constants.frame_header,
		Body = Constants.frame_body,
		Heartbeat = Constants.frame_heartbeat
	}
}
