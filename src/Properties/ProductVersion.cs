/*
 * Assembly-level attribute that carries a server version string: empty from the parameterless
 * constructor, otherwise the text passed in.
 */
namespace IXVEVO.Landarex.Server.Agent.Properties
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ProductVersion : Attribute
    {
        public string ServerVersion { get; set; }

        public ProductVersion()
        {
            this.ServerVersion = string.Empty;
        }

        public ProductVersion(string version)
        {
            this.ServerVersion = version;
        }
    }
}
