namespace QuanoDor.SoltaDor
{
    using System;

    /// <summary>
    /// Event data of RenderEventHandler
    /// </summary>
    public class RenderEventArgs : EventArgs
    {
    }
}
