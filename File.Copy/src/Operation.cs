/*
 * Names the three file operations, each pinned to an explicit numeric value.
 */
namespace File.Copy;

public enum Operation
{
    Copy = 0,
    Move = 1,
    Delete = 2,
}
