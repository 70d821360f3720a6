/*
 * Shows guided-tour steps as white, wrapped text lines in a window placed just to the left of a
 * given point. Each step's text is split into a heading and a description. SetContent shows one
 * extra text block on the same window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PowerAutomateFlowGenerator.Services;
using PowerAutomateFlowGenerator.Helpers;
using Application = System.Windows.Application;
using Exception = System.Exception;
using MongoDB.Driver;
using PowerAutomateFlowGenerator.Models;

namespace PowerAutomateFlowGenerator
{
    public partial class TourGuidePopup : Window
    {
        public TourGuidePopup(List<string> tourSteps,Point buttonPosition)
        {
            InitializeComponent();
            TourGuideData(tourSteps, buttonPosition);
        }
        public void TourGuideData(List<string> tourSteps, Point buttonPosition)
        {
            // Puts the window's right edge 10 units left of the point, using the Width the window
            // has at this moment. For example, X 800 and Width 300 give Left 490.
            Left = buttonPosition.X - Width - 10;
            Top = buttonPosition.Y;

            var container = (StackPanel)FindName("PopupContainer");

            foreach (var step in tourSteps)
            {
                // Splits on the first two colons only. For example, "Step 1:Filters:Pick a value:
                // any" shows "Step 1:Filters:" and then, on a new line, "Pick a value: any". A
                // step with fewer than two colons throws IndexOutOfRangeException.
                var stepparts = step.Split(new[] { ':' }, 3);
                string titleAndDescription = stepparts[0] + ":" + stepparts[1] + ":" + "\n" + stepparts[2];
                var textBlock = new TextBlock
                {
                    Text = titleAndDescription,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 5, 0, 0),
                    FontSize = 13,
                    Foreground = System.Windows.Media.Brushes.White
                };
                container.Children.Add(textBlock);
            }
        }
        public void SetContent(string content)
        {
            // Assigns the text and then makes txtContent visible.
            this.txtContent.Text = content;
            this.txtContent.Visibility = Visibility.Visible;
        }
    }
}
