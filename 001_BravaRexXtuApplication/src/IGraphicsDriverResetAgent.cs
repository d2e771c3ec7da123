/*
 * Defines one event that signals graphics controls have been reset.
 */
namespace BravaRex.XtuApplication
{
    using System;

    public interface IGraphicsDriverResetAgent
    {
        event EventHandler GraphicsControlsReset;
    }
}
