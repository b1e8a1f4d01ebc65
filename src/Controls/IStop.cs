namespace QuanoDor.Controls
{
    /// <summary>
    /// Something whose running work can be asked to stop
    /// </summary>
    public interface IStop
    {
        void Stop();
    }
}
