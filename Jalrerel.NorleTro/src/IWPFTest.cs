namespace Jalrerel.NorleTro
{
    /// <summary>
    /// A WPF scene that VideoTest renders in its VideoWindow, frame after frame.
    /// </summary>
    public interface IWPFTest
    {
        /// <summary>Builds the scene in the window.</summary>
        void InitScene(VideoWindow window);

        /// <summary>Moves the scene on by one frame.</summary>
        void RenderScene(VideoWindow window);

        /// <summary>The amount of work one frame counts for (pixels, or triangle-pixels).</summary>
        double GetSceneCount();
    }
}
