/*
 * Plain data record holding a message's id, text, type, action and target strings.
 */
using System;

public class PecoMessageInfo
{
	public string Id;
	public string Message;
	public string Type;
	public string Action;
	public string Target;
	public PecoMessageInfo()
	{}

}
