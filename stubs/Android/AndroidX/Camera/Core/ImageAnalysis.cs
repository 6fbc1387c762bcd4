// Stand-in of AndroidX.Camera.Core.ImageAnalysis: the frame analysis use case; frames reach its analyzer from a bound camera (none here).
namespace AndroidX.Camera.Core
{
    public class ImageAnalysis : UseCase
    {
        public const int OutputImageFormatYuv420888 = 1;
        public const int StrategyKeepOnlyLatest = 0;

        public IAnalyzer Analyzer { get; private set; }
        public void SetAnalyzer(Java.Util.Concurrent.IExecutor executor, IAnalyzer analyzer) => Analyzer = analyzer;

        public interface IAnalyzer
        {
            void Analyze(IImageProxy image);
        }

        public class Builder
        {
            public Builder SetOutputImageFormat(int format) => this;
            public Builder SetBackpressureStrategy(int strategy) => this;
            public ImageAnalysis Build() => new ImageAnalysis();
        }
    }
}
