using System;

namespace MelvoZa.Form.Core.Api.Annotations
{
    /// <summary>
    /// Describes one parameter of a script-callable API method, by name, for the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = true)]
    public class ParameterAnnotationAttribute : Attribute
    {
        public ParameterAnnotationAttribute(string methodTitle, string parameterName, string description, string typeName, string example, int required)
        {
            MethodTitle = methodTitle;
            ParameterName = parameterName;
            Description = description;
            TypeName = typeName;
            Example = example;
            Required = required;
        }

        public string MethodTitle { get; }

        public string ParameterName { get; }

        public string Description { get; }

        public string TypeName { get; }

        public string Example { get; }

        /// <summary>
        /// 1 required, 0 optional
        /// </summary>
        public int Required { get; }
    }
}
