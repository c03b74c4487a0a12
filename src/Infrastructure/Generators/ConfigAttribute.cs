/*
 * Marks a config asset type with its Addressables path; a many config's path is the label of its assets.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigAttribute : Attribute
    {
        public string Path { get; }
        public bool Many { get; }

        public ConfigAttribute(string path, bool many = false)
        {
            Path = path;
            Many = many;
        }
    }
}
