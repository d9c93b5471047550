/*
 * Holds a variable type with a description and optional example text; the constructor stores all
 * three exactly as given.
 */
using File.Model;

namespace File.Base
{
    public class VariableName
    {
        public VariableType? Name { get; set; }

        public string Description { get; set; }

        public string Example { get; set; }

        public VariableName(VariableType name, string description, string? example = null)
        {
            Name = name;
            Description = description;
            Example = example;
        }
    }
}
