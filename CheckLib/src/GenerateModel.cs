/*
 * Carries a generation request (reference text, command, and optional length and requirement) and
 * the single generated text that comes back.
 */
namespace CheckLib
{
    public class GenerateRequest : RequestBase
    {
        public required string ReferenceText { get; set; }
        public required CommandName GenerateCommandName { get; set; }
        public int? GenerateTextLength { get; set; }
        public string? CommandRequirement { get; set; }
    }

    public class GenerateResult
    {
        public string? GenerateText { get; set; }
    }
}
