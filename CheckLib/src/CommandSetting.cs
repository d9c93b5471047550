/*
 * Holds a command type and a command name as one settable pair.
 */
namespace CheckLib;

public class CommandSetting
{
	public CommandType CommandType { get; set; }
    public CommandName CommandName { get; set; }
}
