/*
 * Code-behind for a user control, not a full page, whose constructor only builds it from its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using RaccoonCore.ViewModels;
using FB2Library.Elements;
using FB2Library;
using RaccoonReader.Services;
using FB2Library.Elements.Lists;
using Caliburn.Micro;
using RaccoonReader.SLUtils;

namespace RaccoonReader.Screens
{
    public partial class BookContentView : UserControl
    {
        public BookContentView()
        {
            InitializeComponent();
        }
    }
}
