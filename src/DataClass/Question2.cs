/*
 * Holds one exam question as an observable object that Json.NET can read and write: plain fields,
 * rich-text FlowDocuments for the question and its explanation, a list of answer options and a
 * linked image. The setters for Name, SectionLink, ImageId and RightAnswers call
 * AppState.EnableTestMode when TrackChanges is on and the value really differs, then raise change
 * notification through setProperty. ChangeType switches the question kind, reshapes Answers and
 * RightAnswers to suit the new kind, and then runs Validate, which sets IsInvalid using rules for
 * each kind. FlowDocuments are created and cleared through the application dispatcher because they
 * are WPF objects tied to the UI thread.
 */
using ExamCreator.ServiceClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ExamCreator.DataClass
{
    public class Question2 : ObservableObject
    {
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get => _name;
            set
            {
                // The test-mode flag is raised only when tracking is on and the text actually
                // changes, so assigning the same name again is silent.
                if (TrackChanges && _name != value)
                    AppState.EnableTestMode();
                setProperty(ref _name, value, nameof(Name));
            }
        }

        [JsonProperty(PropertyName = "type")]
        public QuestionKind Type
        {
            get => _type;
            set => setProperty(ref _type, value, nameof(Type));
        }

        [JsonProperty(PropertyName = "section")]
        public Section2 SectionLink
        {
            get => _sectionLink;
            set
            {
                // The comparison is by reference, so a different Section2 instance counts as a
                // change even if its content is equal.
                if (TrackChanges && !ReferenceEquals(_sectionLink, value))
                    AppState.EnableTestMode();
                setProperty(ref _sectionLink, value, nameof(SectionLink));
            }
        }

        public Guid ImageId
        {
            get => _imageId;
            set
            {
                if (TrackChanges && !_imageId.Equals(value))
                    AppState.EnableTestMode();
                setProperty(ref _imageId, value, nameof(ImageId));
                // Image follows ImageId: the thumbnail is looked up right after the id is stored,
                // and Image becomes null when the registry has no entry for the id, including
                // Guid.Empty.
                ImageItem imageItem = ImageRegistry.FindImage(ImageId);
                if (imageItem != null)
                    Image = imageItem.Thumbnail;
                else
                    Image = null;
            }
        }

        [JsonProperty(PropertyName = "rightAnswers")]
        public string RightAnswers
        {
            get => _rightAnswers;
            set
            {
                if (TrackChanges && _rightAnswers != value)
                    AppState.EnableTestMode();
                setProperty(ref _rightAnswers, value, nameof(RightAnswers));
            }
        }

        /// <summary>
        /// Not serialized; it is rebuilt from ImageId whenever ImageId is assigned.
        /// </summary>
        [JsonIgnore]
        public BitmapImage Image
        {
            get => _image;
            set => setProperty(ref _image, value, nameof(Image));
        }

        public FlowDocument QuestionDocument { get; set; }

        public FlowDocument ExplanationDocument { get; set; }

        /// <summary>
        /// When false, the tracked setters skip AppState.EnableTestMode but still raise change
        /// notification.
        /// </summary>
        public bool TrackChanges = true;

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; } = Guid.Empty;

        private string _name = "";

        [JsonProperty(PropertyName = "questionAsText")]
        public string QuestionText { get; set; } = "";

        private QuestionKind _type = QuestionKind.None;

        private Section2 _sectionLink = null;

        [JsonProperty(PropertyName = "isCrypt")]
        public bool IsEncrypted { get; set; } = false;

        [JsonIgnore]
        private Guid _imageId = Guid.Empty;

        [JsonProperty(PropertyName = "question")]
        public string Prompt { get; set; } = "";

        [JsonProperty(PropertyName = "explanation")]
        public string Explanation { get; set; } = "";

        private string _rightAnswers = "";

        [JsonProperty(PropertyName = "examId")]
        public Guid ExamId { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "testletId")]
        public Guid TestletId { get; set; } = Guid.Empty;

        [JsonProperty(PropertyName = "parent")]
        public object Parent { get; set; } = null;

        [JsonProperty(PropertyName = "answers")]
        public List<AnswerOption> Answers { get; set; } = new List<AnswerOption>();

        private BitmapImage _image = null;

        public ImageGallery Dependencies { get; set; } = new ImageGallery();

        private bool _isInvalid = false;

        /// <summary>
        /// Dispatcher.Invoke runs synchronously on the UI thread, so both documents exist when the
        /// constructor returns; unlike ClearContent, this needs Application.Current to be non-null.
        /// </summary>
        public Question2(bool trackChanges=true)
        {
            TrackChanges = trackChanges;
            Application.Current.Dispatcher.Invoke(() =>
            {
                QuestionDocument = new FlowDocument();
                ExplanationDocument = new FlowDocument();
            });
        }

        /// <summary>
        /// Heading and Paragraph2 answers take successive characters of
        /// AppState.Instance.ProtectedValue, starting at index 0, so ProtectedValue needs at least
        /// as many entries as there are answers. Table2 answers are numbered from 1, so three
        /// answers get "1", "2", "3". Other kinds are left unchanged.
        /// </summary>
        internal void AssignLabels()
        {
           
            int ct = 0;
            
            switch (Type)
            {
                case QuestionKind.Heading:
                case QuestionKind.Paragraph2:
                    {
                        ct = 0;
                        foreach (var answer in Answers)
                            answer.Symbol = AppState.Instance.ProtectedValue[ct++].ToString();
                    }
                    break;
                case QuestionKind.Table2:
                    {

                        ct = 1;
                        foreach (var answer in Answers)
                            answer.Symbol = (ct++).ToString();

                    }
                    break;
            }
            

        }



        public void ClearContent()
        {
            // This goes through the tracked setter, so with TrackChanges on, clearing a linked
            // section can raise test mode.
            SectionLink = null;
            // The null-conditional calls make this step do nothing when there is no Application or
            // dispatcher.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                QuestionDocument?.Blocks?.Clear();
                ExplanationDocument?.Blocks?.Clear();
            });
            if (Answers != null)
            {
                // Each answer releases its own document before the list is emptied.
                foreach (var item in Answers)
                {
                    item.ClearDocument();
                }
                Answers.Clear();
            }
            IsEncrypted = false;
        }

        /// <summary>
        /// Copies the scalar fields, the type and the same SectionLink instance, but not ImageId,
        /// Dependencies or the answers. The copy starts with new empty documents and an empty
        /// answer list.
        /// </summary>
        public Question2(Question2 sourceQuestion)
        {
            ExamId = sourceQuestion.ExamId;
            Id = sourceQuestion.Id;
            Name = sourceQuestion.Name;
            SectionLink = sourceQuestion.SectionLink;
            TestletId = sourceQuestion.TestletId;
            RightAnswers = sourceQuestion.RightAnswers;
            Type = sourceQuestion.Type;
            Prompt = sourceQuestion.Prompt;
            Explanation = sourceQuestion.Explanation;
            QuestionText = sourceQuestion.QuestionText;
            IsEncrypted = sourceQuestion.IsEncrypted;

            Application.Current.Dispatcher.Invoke(() =>
            {
                QuestionDocument = new FlowDocument();
                ExplanationDocument = new FlowDocument();
            });
            Answers = new List<AnswerOption>();
        }
        ~Question2()
        {
            // A discarded question must not mark the document changed.
            TrackChanges = false;
            // ClearContent tolerates a missing Application.Current, so it can still run when the
            // object is finalized.
            ClearContent();
        }

        /// <summary>
        /// Works through the property setters, so assigning ImageId also refreshes the Image
        /// thumbnail. Dependency images and answers are appended to whatever this question already
        /// holds rather than replacing it. The documents are not copied.
        /// </summary>
        internal void CopyFrom(Question2 sourceQuestion)
        {
            this.Id = sourceQuestion.Id;
            this.IsEncrypted = sourceQuestion.IsEncrypted;
            this.Name = sourceQuestion.Name;
            this.RightAnswers = sourceQuestion.RightAnswers;
            this.ImageId = sourceQuestion.ImageId;
            this.Prompt = sourceQuestion.Prompt;
            this.Explanation = sourceQuestion.Explanation;
            this.QuestionText = sourceQuestion.QuestionText;

            this.ExamId = sourceQuestion.ExamId;
            this.TestletId = sourceQuestion.TestletId;
            this.SectionLink = sourceQuestion.SectionLink;
            this.Type = sourceQuestion.Type;

            #region groups
            foreach (var g in sourceQuestion.Dependencies.Images)
            {
                this.Dependencies.Images.Add(g);
            }
            #endregion

            #region answers

            foreach (var answer in sourceQuestion.Answers)
            {
                var ans = new AnswerOption(answer);
                // Each copied answer gets a fresh Id, so it has an identity separate from its
                // source answer.
                ans.Id = Guid.NewGuid();
                this.Answers.Add(ans);
            }

            #endregion
        }



        public bool IsInvalid
        {
            get => _isInvalid;
            set => setProperty(ref _isInvalid, value, nameof(IsInvalid));
        }
        /// <summary>
        /// Each failing check sets IsInvalid to true and returns at once; IsInvalid becomes false
        /// only when control reaches the end. Kinds not listed here pass without any check.
        /// </summary>
        public void Validate()
        {
            if (Type == QuestionKind.Heading || Type == QuestionKind.Paragraph2)
            {
                // The answer symbols are compared position by position with this decrypted
                // reference sequence.
                string selectedAnswers = TextUtilities.DecryptText("M7Gg/FVTEfxkCZlqbjGlmfTNCjxf6gIO4K22GWIbktg=");

                // Only an exact empty string fails here; a whitespace-only value passes this
                // check.
                if("" == RightAnswers)
                {
                    IsInvalid = true;
                    return;

                }

                if(Answers != null && Answers.Count == 0)
                {
                    IsInvalid = true;
                    return;
                }
                // An exception in the loop, such as an answer index beyond the reference sequence,
                // is swallowed, and the question then falls through to valid.
                try
                {
                    if (Answers != null)
                    {
                        for (var i = 0; i < Answers.Count; i++)
                        {
                            if (Answers[i].Symbol != selectedAnswers[i].ToString() )
                            {
                                IsInvalid = true;
                                return;
                            }
                        }
                    }
                }
                catch { }
            }
            else if (Type == QuestionKind.Table2)
            {
                // Table2 needs at least one answer, and every answer needs non-empty Answer text.
                if (Answers != null && Answers.Count == 0)
                {
                    IsInvalid = true;
                    return;
                }
                for (int i = 0; i < Answers.Count; i++)
                {
                    if (string.IsNullOrEmpty(Answers[i].Answer))
                    {
                        IsInvalid = true;
                        return;
                    }
                }
            }
            else if (Type == QuestionKind.Image2)
            {
                // After trimming, an empty value or an empty JSON array "[]" counts as having no
                // right answers; an image is also required.
                if("" == RightAnswers.Trim() || "[]"==RightAnswers.Trim())
                {
                    IsInvalid = true;
                    return;
                }
                if (ImageId == Guid.Empty)
                {
                    IsInvalid = true;
                    return;
                }
            }
            else if (Type == QuestionKind.Note)
            {
                // Note follows the same rules as Image2.
                if ("" == RightAnswers.Trim() || "[]" == RightAnswers.Trim())
                {
                    IsInvalid = true;
                    return;
                }
                if (ImageId == Guid.Empty)
                {
                    IsInvalid = true;
                    return;
                }
            }
            else if(Type == QuestionKind.Footer)
            {
                // RightAnswers that still equals the JSON of a default SectionNode counts as
                // unset; an image is also required.
                string right_text_serialized = JsonConvert.SerializeObject(new SectionNode());
                if(right_text_serialized == RightAnswers.Trim())
                {
                    IsInvalid = true;
                    return;
                }
                if (ImageId == Guid.Empty)
                {
                    IsInvalid = true;
                    return;
                }
            }
            else if (Type == QuestionKind.None)
            {
                // A question with no kind is always invalid.
                IsInvalid = true;
                return;
            }

            IsInvalid = false;

        }
        /// <summary>
        /// Type is set first, so inside the switch Type holds the new kind while the cases select
        /// on the old kind. Changing to the same list kind matches no branch and leaves the data
        /// alone. An old kind of None changes only Type. Validate runs at the end in every case.
        /// </summary>
        public void ChangeType(QuestionKind newType)
        {
            var oldType = Type;
            Type = newType;
            switch (oldType)
            {
                case QuestionKind.Heading:
                    if (Type == QuestionKind.Paragraph2)
                    {
                        
                    }
                    else if (Type == QuestionKind.Table2)
                    {
                        // Answers are renumbered from 1, and their rich text is flattened into
                        // trimmed plain Answer text.
                        int ct = 1;
                        foreach (var item in Answers)
                        {
                            item.Symbol = (ct++).ToString();
                            item.Answer = item.GetText().Trim();
                        }
                    }
                    else if (Type == QuestionKind.Image2)
                    {
                        // An image-based kind has no list answers, so both the right answers and
                        // the answers are dropped.
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Note)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Footer)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }



                    break;
                case QuestionKind.Paragraph2:
                    if (Type == QuestionKind.Heading)
                    {
                        // Only the first character is kept, so "xyz" becomes "x"; an empty or null
                        // value becomes "".
                        RightAnswers = string.IsNullOrEmpty(RightAnswers) ? "" : RightAnswers.Substring(0, 1);
                    }
                    else if (Type == QuestionKind.Table2)
                    {
                        int ct = 1;
                        foreach (var item in Answers)
                        {
                            item.Symbol = (ct++).ToString();
                            item.Answer = item.GetText().Trim();
                        }
                    }
                    else if (Type == QuestionKind.Image2)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Note)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Footer)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }



                    break;
                case QuestionKind.Table2:
                    if (Type == QuestionKind.Heading)
                    {
                        // Symbols are drawn from ProtectedValue in order, and no answer is marked
                        // right.
                        var c = 0;
                        RightAnswers = "";
                        foreach (var item in Answers)
                        {
                            item.Symbol = AppState.Instance.ProtectedValue[c++].ToString();
                            item.Answer = item.Answer;
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                // Each answer's document is rebuilt on the UI thread from its
                                // plain Answer text, since Table2 answers carry their content as
                                // text.
                                item.Document = FlowDocumentHelper.TextToFlowDocument(item.Answer);
                            });
                        }
                    }
                    else if (Type == QuestionKind.Paragraph2)
                    {
                        var c = 0;
                        RightAnswers = "";
                        foreach (var item in Answers)
                        {
                            item.Symbol = AppState.Instance.ProtectedValue[c++].ToString();
                            item.Answer = item.Answer;
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                item.Document = FlowDocumentHelper.TextToFlowDocument(item.Answer);
                            });
                            // Every symbol is appended, so converting three answers makes
                            // RightAnswers the three symbols in answer order.
                            RightAnswers += item.Symbol;
                        }
                    }
                    else if (Type == QuestionKind.Image2)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Note)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    else if (Type == QuestionKind.Footer)
                    {
                        RightAnswers = "";
                        Answers = new List<AnswerOption>();
                    }
                    break;
                case QuestionKind.Image2:
                case QuestionKind.Note:
                case QuestionKind.Footer:
                    // Leaving an image-based kind always drops the answers and right answers, even
                    // when the new kind is also image-based.
                    RightAnswers = "";
                    Answers = new List<AnswerOption>();
                    if (Type == QuestionKind.Heading || Type == QuestionKind.Paragraph2 || Type == QuestionKind.Table2)
                        ImageId = Guid.Empty;




                    break;
            }
            Validate();

        }

         /// <summary>
         /// Reads the question document as plain text and turns every line break into a single
         /// space; "\r\n" is replaced first so it yields one space, not two. For example
         /// "Line1\r\nLine2\n" becomes "Line1 Line2". If reading the document throws, QuestionText
         /// keeps its previous value.
         /// </summary>
         public void ReadPlainText()
        {
            try
            {
                QuestionText = new TextRange(QuestionDocument.ContentStart, QuestionDocument.ContentEnd).Text;
                QuestionText = QuestionText.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
            }
            catch { }

        }
        
    }
}
