/*
 * Shows six step tags and highlights the tag that matches the NavigationType dependency property.
 * A change of that property calls ToggleGridState, which dims every tag, stops the pulse on the
 * old tag and starts an endless pulse on the new one. Clicking a tag maps it back to a
 * NavigationType and opens the navigation dialog through a dialog service taken from the service
 * locator. GetNavigationTypeTag and GetNavigationType are inverse mappings between the enum and
 * the tag elements.
 */
using CommonServiceLocator;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// NavigationControl.xaml 的交互逻辑
	/// </summary>
	public partial class NavigationControl : UserControl
	{
		public static readonly DependencyProperty NavigationTypeProperty = DependencyProperty.Register(
			"NavigationType", typeof(NavigationType), typeof(NavigationControl),
			new FrameworkPropertyMetadata(NavigationType.None, (s, e) =>
			{
				// The pattern checks only cast the callback arguments; a property change always
				// passes both enum values through to the highlight logic.
				if (s is NavigationControl control && e.NewValue is NavigationType newType && e.OldValue is NavigationType oldType)
				{
					control.ToggleGridState(oldType, newType);
				}
			}));

		private readonly IDialogService dialogService;
		public NavigationType NavigationType
		{
			get { return (NavigationType)GetValue(NavigationTypeProperty); }
			set { SetValue(NavigationTypeProperty, value); }
		}

		public NavigationControl()
		{
			InitializeComponent();

			// Stays null when no locator is set or nothing is registered; clicks then open no
			// dialog because of the null-conditional call below.
			dialogService = ServiceLocator.Current?.TryResolve<IDialogService>();
		}


		private void ToggleGridState(NavigationType oldType, NavigationType newType)
		{
			double notSelectedOpacity = .4;
			// With None, all tags stay fully visible; with any step, all drop to 0.4 and only the
			// selected tag is raised again below.
			double tagOpacity = newType == NavigationType.None ? 1 : notSelectedOpacity;
			CreateDatasetTag.Opacity = CreateProjectTag.Opacity = SelectModelTag.Opacity = AnnotationTag.Opacity =
				TrainingTag.Opacity = EvaluationTag.Opacity = tagOpacity;

			UIElement oldUIElement = GetNavigationTypeTag(oldType);
			UIElement newUIElement = GetNavigationTypeTag(newType);
			// Clearing the animation lets the old tag fall back to its local value, the 0.4 just
			// assigned, so it stops pulsing dimmed.
			if (oldUIElement != null)
				oldUIElement.BeginAnimation(UIElement.OpacityProperty, null);

			if (newUIElement == null)
				return;

			double maxOpacity = 1;
			newUIElement.Opacity = maxOpacity;
			// Fades between 0.7 and 1 over one second each way and repeats until a later toggle
			// clears it.
			newUIElement.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation
			{
				From = 0.7,
				To = maxOpacity,
				Duration = new Duration(new System.TimeSpan(0, 0, 0, 1, 0)),
				RepeatBehavior = RepeatBehavior.Forever,
				AutoReverse = true,
			});

		}

		/// <summary>
		/// 用 <see cref="NavigationType"/> 枚举得到实际相应的链接元素
		/// </summary>
		private UIElement GetNavigationTypeTag(NavigationType type)
		{
			// None and any unlisted value give null, which ToggleGridState treats as nothing to
			// animate.
			switch (type)
			{
				case NavigationType.CreateDataset: return CreateDatasetTag;
				case NavigationType.CreateProject: return CreateProjectTag;
				case NavigationType.SelectModel: return SelectModelTag;
				case NavigationType.Annotation: return AnnotationTag;
				case NavigationType.Training: return TrainingTag;
				case NavigationType.Evaluation: return EvaluationTag;
				default:
					break;
			}

			return null;
		}

		/// <summary>
		/// 通过元素到 <see cref="NavigationType"/>
		/// </summary>
		private NavigationType GetNavigationType(UIElement element)
		{
			// An element that is none of the six tags maps to None.
			NavigationType navigation = NavigationType.None;
			if (element == CreateDatasetTag)
			{
				navigation = NavigationType.CreateDataset;
			}
			else if (element == CreateProjectTag)
			{
				navigation = NavigationType.CreateProject;
			}
			else if (element == SelectModelTag)
			{
				navigation = NavigationType.SelectModel;
			}
			else if (element == AnnotationTag)
			{
				navigation = NavigationType.Annotation;
			}
			else if (element == TrainingTag)
			{
				navigation = NavigationType.Training;
			}
			else if (element == EvaluationTag)
			{
				navigation = NavigationType.Evaluation;
			}

			return navigation;
		}

		private void NavigationTag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Senders that are not UIElements are ignored.
			if (!(sender is UIElement element))
				return;

			NavigationType navigation = GetNavigationType(element);

			// The clicked step reaches the guide dialog under the key "NavigationType".
			DialogParameters dialogParameters = new DialogParameters()
			{
				{ "NavigationType", navigation }
			};

			// The result callback is empty, so the dialog's outcome is discarded.
			dialogService?.ShowDialog(ViewModels.DialogNames.NavigationViewModel, dialogParameters, result =>
			{

			});

		}

	}
}
