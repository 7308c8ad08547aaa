/*
 * Lists gifts, each with an object id, a title, a message and a data string.
 */
using System.Collections.Generic;

public class FacebookGiftConfig
{
	public List<OpenGraphGift> Gifts { get; set; }
}

public class OpenGraphGift
{
	public string ObjectId { get; set; }
	public string Title { get; set; }
	public string Message { get; set; }
	public string Data { get; set; }
}
