using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceText
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal ResourceText()
    {
    }

    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager(RuntimeGuard.Lookup(1924362136), typeof(ResourceText).Assembly);
            }

            return resourceManager;
        }
    }

    internal static CultureInfo Culture
    {
        get { return resourceCulture; }
        set { resourceCulture = value; }
    }
}
