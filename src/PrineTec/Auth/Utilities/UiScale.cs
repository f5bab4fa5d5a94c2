/*
 * Gives forms one shared font-based auto-scaling setup by setting a container's scale mode and
 * design dimensions to fixed values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PrineTec.Auth.Utilities;

public static class UiScale
{
    public const AutoScaleMode DesignAutoScaleMode = AutoScaleMode.Font;

    public static readonly SizeF DesignDimensions = new(7F, 15F);

    public static void Apply(ContainerControl form)
    {
        form.AutoScaleDimensions = DesignDimensions;
        form.AutoScaleMode = DesignAutoScaleMode;
    }
}
