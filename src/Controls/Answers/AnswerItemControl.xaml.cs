/*
 * Forwards edits and delete requests for a single answer row to its owner. LostFocus raises
 * OnChanged, and the delete button raises OnDelete. Each event carries the AnswerOption in
 * DataContext, and nothing is raised when DataContext is anything else.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ExamCreator.DataClass;

namespace ExamCreator.Controls.Answers {
/// <summary>
/// Interaction logic for AnswerItemControl.xaml
/// </summary>
public partial class AnswerItemControl : UserControl {

    public event EventHandler<AnswerOption> OnDelete;
    public event EventHandler<AnswerOption> OnChanged;

    public AnswerItemControl() {
        InitializeComponent();
    }

    private void AnswerTextBox_LostFocus( object sender, RoutedEventArgs e ) {
        // Changes are reported once, when the text box loses focus, not on every keystroke.
        if( DataContext is AnswerOption answer ) OnChanged?.Invoke( this, answer );
    }

    private void DeleteButton_Click( object sender, RoutedEventArgs e ) {
        if( DataContext is AnswerOption answer ) OnDelete?.Invoke( this, answer );
    }
}
}
