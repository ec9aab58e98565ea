/*
 * Turns four toolbar button clicks into string action codes raised through onAction, and keeps a
 * set of add-permission flags in step with the control's data context. When the DataContext
 * changes, toolbarState.UpdateForObject recomputes the flags from the new object's type. On load,
 * the ToolbarGrid's own DataContext is pointed at that state object, so bindings inside the grid
 * read the flags rather than the inherited context. Listeners tell the buttons apart only by the
 * code string, for example NEW_QSET.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ExamCreator.Controls
{
    /// <summary>
    /// Interaction logic for ExamToolbar.xaml
    /// </summary>
    public partial class ExamToolbar : UserControl
    {
        /// <summary>
        /// Subscribers receive this control as sender and one of NEW_EXAM, NEW_TESTLET, NEW_QSET or
        /// NEW_QUESTION; with no subscriber a click does nothing.
        /// </summary>
        public event EventHandler<string> onAction;

        public ExamToolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One state instance lives for the whole control and is updated in place rather than
        /// replaced, so the grid binding set in OnLoaded keeps seeing current values.
        /// </summary>
        private ToolbarState toolbarState =
            new ToolbarState();

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            toolbarState.UpdateForObject(this.DataContext);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ToolbarGrid.DataContext = toolbarState;
        }

        private void NewExamButton_Click(object sender, RoutedEventArgs e)
        {
            onAction?.Invoke(this, "NEW_EXAM");
        }

        private void NewTestletButton_Click(object sender, RoutedEventArgs e)
        {
            onAction?.Invoke(this, "NEW_TESTLET");
        }

        private void NewQSetButton_Click(object sender, RoutedEventArgs e)
        {
            onAction?.Invoke(this, "NEW_QSET");
        }

        private void NewQuestionButton_Click(object sender, RoutedEventArgs e)
        {
            onAction?.Invoke(this, "NEW_QUESTION");
        }

        public class ToolbarState : ObservableObject
        {
            private bool canAddExam = false;

            public bool CanAddExam
            {
                get => canAddExam;
                set => this.setProperty<bool>(ref canAddExam, value, nameof(CanAddExam));
            }

            private bool canAddTestlet = false;

            public bool CanAddTestlet
            {
                get => canAddTestlet;
                set => this.setProperty<bool>(ref canAddTestlet, value, nameof(CanAddTestlet));
            }

            private bool canAddQSet = false;

            public bool CanAddQSet
            {
                get => canAddQSet;
                set => this.setProperty<bool>(ref canAddQSet, value, nameof(CanAddQSet));
            }

            private bool canAddQuestion = false;

            public bool CanAddQuestion
            {
                get => canAddQuestion;
                set => this.setProperty<bool>(ref canAddQuestion, value, nameof(CanAddQuestion));
            }

            /// <summary>
            /// Type checks run in order and the first match returns, so an object matching more
            /// than one test gets the earlier result. Any other object, null included, leaves all
            /// four flags at their previous values, which start as false.
            /// </summary>
            public void UpdateForObject(object currentObject)
            {
                if (currentObject is Exam2)
                {
                    CanAddExam = true;
                    CanAddQSet = CanAddTestlet = CanAddQuestion = false;
                    return;
                }

                if (currentObject is Exam)
                {   // Testlets
                    CanAddQuestion = false;
                    CanAddTestlet = CanAddQSet = CanAddExam = true;
                    return;
                }

                // Qsets, Qdefs or Q's are all the same
                if (currentObject is Exam3 || currentObject is QuestionBlock || currentObject is Question2)
                {
                    CanAddExam = CanAddQuestion = true;
                    CanAddTestlet = CanAddQSet = false;
                }
            }
        }
    }
}
