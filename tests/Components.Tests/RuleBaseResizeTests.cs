using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ImageProcessing;
using Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Prism.Regions;

namespace Components.Tests
{
    /// <summary>
    /// A resize choice is stored as the size 002's resize step reads, and reopening the block shows
    /// the same choice again.
    /// </summary>
    public class RuleBaseResizeTests
    {
        /// <summary>
        /// Opens the view model on the parameter as navigation does. Its constructor runs its list
        /// initializers, then may stop where it names the resize modes from WPF's application
        /// resources, which do not load here; the mode list is left empty.
        /// </summary>
        private static T Open<T>(string key, object parameter) where T : INavigationAware
        {
            var viewModel = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            try { typeof(T).GetConstructor(Type.EmptyTypes).Invoke(viewModel, null); } catch (TargetInvocationException) { }
            typeof(T).GetField("resizeModeViewModels", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, new List<ResizeModeViewModel>());
            viewModel.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { key, parameter } }));
            return viewModel;
        }

        [Theory]
        [InlineData("1/2", 16)]
        [InlineData("1/16", 2)]
        [InlineData("2", 64)]
        public void ImageResizeChoiceSizesTheImageAndSurvivesReopening(string text, int width)
        {
            var parameter = new ResizeImageProcessingParameter();
            Open<ResizeImageProcessingParameterViewModel>(nameof(ResizeImageProcessingParameter), parameter).ResizeText = text;

            Assert.Equal(text, Open<ResizeImageProcessingParameterViewModel>(nameof(ResizeImageProcessingParameter), parameter).ResizeText);
            var image = new OpenCvImage(32, 32, 1);
            new ResizeImageProcessing(parameter.ResizeSize, parameter.ResizeMode).Process(image);
            Assert.Equal(width, image.Width);
        }

        [Theory]
        [InlineData("⅛", 4)]
        [InlineData("½", 16)]
        [InlineData("×4", 128)]
        public void ScoreMapResizeChoiceSizesTheMapAndSurvivesReopening(string text, int width)
        {
            var parameter = new ResizeScoreMapProcessingParameter();
            Open<ResizeScoreMapProcessingParameterViewModel>(nameof(ResizeScoreMapProcessingParameter), parameter).ResizeText = text;

            Assert.Equal(text, Open<ResizeScoreMapProcessingParameterViewModel>(nameof(ResizeScoreMapProcessingParameter), parameter).ResizeText);
            var scoreMap = new OpenCvImage(32, 32, 1);
            new ResizeScoreMapProcessing(parameter.ResizeSize, parameter.ResizeMode).Process(scoreMap);
            Assert.Equal(width, scoreMap.Width);
        }
    }
}
