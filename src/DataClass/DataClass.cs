/*
 * Data models for an exam built in the editor: Section2 is a named group with an id and a counter,
 * and Exam2 is the root that holds exam metadata, a collection of Exam containers (each with Items
 * blocks and direct Questions) and a list of Section2 entries. The metadata setters call
 * AppState.EnableTestMode when trackChanges is on and the value really changes. The searches,
 * counts and flattening walk the same exam → Exam container → QuestionBlock → Question2 shape on a
 * thread-pool task through Task.Run, and BuildFileName and MoveItem block on those tasks through
 * Result. The FlowDocument and the Sections clear are run on the WPF application dispatcher.
 */
using ExamCreator.DataClass;
using ExamCreator.ServiceClasses;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace ExamCreator.DataClass
{
    /// <summary>
    /// Named grouping record; Name raises change notification through setProperty, while Id and
    /// Counter are plain auto-properties that notify nothing.
    /// </summary>
    public class Section2 : ObservableObject
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        private string _Name = "";
        [JsonProperty(PropertyName = "name")]
        public string Name { get => _Name; set => setProperty(ref _Name, value); }

        [JsonProperty(PropertyName = "counter")]
        public int Counter { get; set; }

        public Section2() : base()
        {
            Name = "";
        }
    }

    /// <summary>
    /// Modèle d'un examen
    /// </summary>
    public class Exam2 : ObservableObject
    {
        /// <summary>
        /// When false, set through the constructor's auto argument, the metadata setters below
        /// still notify but skip AppState.EnableTestMode.
        /// </summary>
        public bool trackChanges = true;
        [JsonProperty(PropertyName = "apiKey")]
        public KeyPair ApiKey = new KeyPair();

        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Besides the usual change check, every assignment to Name also copies the value into
        /// NameSnapshot, even when the value is unchanged.
        /// </summary>
        private string _Name = "";
        [JsonProperty(PropertyName = "name")]
        public string Name { get => _Name; set { if (trackChanges && _Name != value) AppState.EnableTestMode(); setProperty(ref _Name, value); NameSnapshot = value; } }

        private string _Number = "";
        [JsonProperty(PropertyName = "number")]
        public string Number { get => _Number; set { if (trackChanges && _Number != value) AppState.EnableTestMode(); setProperty(ref _Number, value); } }

        /// <summary>
        /// Serialized under the key "counter", so renaming that key changes which JSON field loads
        /// into MaxPoints; the default is 850.
        /// </summary>
        private int _MaxPoints = 850;
        [JsonProperty(PropertyName = "counter")]
        public int MaxPoints { get => _MaxPoints; set { if (trackChanges && _MaxPoints != value) AppState.EnableTestMode(); setProperty(ref _MaxPoints, value); } }

        private int _TimeLimitMinutes = 120;
        [JsonProperty(PropertyName = "timeLimitMinutes")]
        public int TimeLimitMinutes { get => _TimeLimitMinutes; set { if (trackChanges && _TimeLimitMinutes != value) AppState.EnableTestMode(); setProperty(ref _TimeLimitMinutes, value); } }

        private string _TestVersion = "";
        [JsonProperty(PropertyName = "testVersion")]
        public string TestVersion { get => _TestVersion; set { if (trackChanges && _TestVersion != value) AppState.EnableTestMode(); setProperty(ref _TestVersion, value); } }

        /// <summary>
        /// The initial value is computed once when the object is created and is written to the
        /// backing field directly, so it never triggers EnableTestMode; its JSON key is "dateDate".
        /// </summary>
        private string _ExamDate = ImageUtility.FormatDate(DateTime.Now);
        [JsonProperty(PropertyName = "dateDate")]
        public string ExamDate { get => _ExamDate; set { if (trackChanges && _ExamDate != value) AppState.EnableTestMode(); setProperty(ref _ExamDate, value); } }

        private string _Author = "";
        [JsonProperty(PropertyName = "examAuthor")]
        public string Author { get => _Author; set { if (trackChanges && _Author != value) AppState.EnableTestMode(); setProperty(ref _Author, value); } }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; } = "";

        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; } = "";

        /// <summary>
        /// Not serialized; it only mirrors the last value assigned to Name.
        /// </summary>
        private string _NameSnapshot = "";
        [JsonIgnore]
        public string NameSnapshot { get => _NameSnapshot; set => setProperty(ref _NameSnapshot, value); }

        /// <summary>
        /// Created in the constructor on the dispatcher thread, because a FlowDocument can only be
        /// used from the thread that created it.
        /// </summary>
        public FlowDocument Document { get; set; }

        public ExamState State = ExamState.Draft;

        /// <summary>
        /// Returns the container of child by comparing object references: this exam for an Exam
        /// container, the container for a block or a direct question, the block for a question
        /// inside it, and null when child is not found.
        /// </summary>
        public Task<object> FindParentOf(object child)
        {
            return Task.Run(() =>
            {
                object res = null;
                foreach (Exam section in Questions)
                {
                    if (child == section) return this;
                    // Each Items entry is treated as a QuestionBlock by the foreach cast.
                    foreach (QuestionBlock block in section.Items)
                    {
                        if (child == block) return section;
                        foreach (Question2 question in block.Questions)
                        {
                            if (child == question) return block;
                        }
                    }
                    foreach (Question2 q in section.Questions)
                    {
                        if (child == q) return section;
                    }
                }
                return res;
            });
        }


        /// <summary>
        /// Replaces any character other than ASCII letters, digits, underscore, dot or whitespace
        /// with '-', then shrinks the spaces around dashes and trims dashes and spaces; "Chimie é"
        /// becomes "Chimie -", then "Chimie-", then "Chimie".
        /// </summary>
        private string ExportNameFilter(string str)
        {
            str = System.Text.RegularExpressions.Regex.Replace(str, "[^a-zA-Z0-9_\\.\\s]", "-");
            return str.Replace("- ", "-").Replace(" -", "-").Replace("--", "-").Trim('-').Trim();
        }

        /// <summary>
        /// Joins the non-blank parts with dots, then appends the container count with "e" and the
        /// total question count with "q"; Name "Bio", Number "101", TestVersion "2", blank Author
        /// and date, 3 containers and 40 questions give "Bio.101.v2.3e.40q".
        /// </summary>
        public string BuildFileName()
        {
            return (ExportNameFilter(Name.Trim()))
                + (string.IsNullOrWhiteSpace(Author) ? "" : "." + ExportNameFilter(Author.Trim()))
                + (string.IsNullOrWhiteSpace(Number) ? "" : "." + ExportNameFilter(Number.Trim()))
                + (string.IsNullOrWhiteSpace(TestVersion) ? "" : ".v" + ExportNameFilter(TestVersion.Trim()))
                + (string.IsNullOrWhiteSpace(ExamDate) ? "" : "." + ExportNameFilter(ExamDate.Trim().Replace("/", "-").Replace(".", "-")))
                + "."
                + Questions.Count.ToString() + "e."
                + CountChildren().Result.ToString() + "q";
        }

        private ObservableCollection<Exam> _Questions = new ObservableCollection<Exam>();
        /// <summary>
        /// Assigning a new collection writes the field directly and raises no property change.
        /// </summary>
        public ObservableCollection<Exam> Questions { get => _Questions; set => _Questions = value; }

        private ObservableCollection<Section2> _Sections = new ObservableCollection<Section2>();
        public ObservableCollection<Section2> Sections { get => _Sections; set => _Sections = value; }

        /// <summary>
        /// Field initializers have already set the defaults through the backing fields, so
        /// construction never calls EnableTestMode.
        /// </summary>
        public Exam2(bool auto = true)
        {
            trackChanges = auto;
            // Application.Current must exist, and Invoke blocks the calling thread until the UI
            // thread has created the document.
            Application.Current.Dispatcher.Invoke(() => { Document = new FlowDocument(); });
        }

        /// <summary>
        /// Matches Title by exact string equality and returns the first match or null.
        /// </summary>
        public Exam FindQuestionByName(string name)
        {
            return Questions.FirstOrDefault(x => x.Title == name);
        }

        public Exam FindQuestionById(Guid id)
        {
            return Questions.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Goes through the setters, so with trackChanges on each metadata value that changes calls
        /// EnableTestMode; MaxPoints is set to 800 here.
        /// </summary>
        public void Reset()
        {
            TimeLimitMinutes = 0;
            MaxPoints = 800;
            // The chained assignment runs right to left, so Name is cleared first, which also
            // clears NameSnapshot.
            FileName = Description = Author = ExamDate = TestVersion = Number = Name = "";
            foreach (Exam section in Questions)
            {
                // Each container is cleared before the collection itself is emptied.
                section.ClearContent();
            }
            // Sections is cleared on the dispatcher, and any exception from that call is caught
            // and ignored, so Reset carries on to clear Questions.
            try{ Application.Current.Dispatcher.Invoke(() => { Sections.Clear(); }); } catch (Exception ex) { }
            Questions.Clear();
        }

        /// <summary>
        /// Inclus les questions à l'intérieurs des sous-sections
        /// </summary>
        /// <returns>Nombre de question q  dans cet examen</returns>
        public Task<int> CountChildren()
        {
            // Only Items entries that are Exam3 or QuestionBlock add to the total; a container
            // with blocks of 3 and 4 questions plus 1 direct question adds 8.
            return Task.Run(() =>
            {
                int res = 0;
                foreach (Exam section in Questions)
                {
                    foreach (object o in section.Items)
                    {
                        if (o is Exam3) res += (o as Exam3).Questions.Count;
                        else if (o is QuestionBlock) res += (o as QuestionBlock).Questions.Count;
                    }
                    res += section.Questions.Count;
                }
                return res;
            });
        }

        /// <summary>
        /// Searches block questions first and then direct questions, container by container, and
        /// returns the first question whose Id equals key.QuestionId, or null.
        /// </summary>
        public Task<Question2> FindAnswerByKey(AnswerOption key)
        {
            return Task.Run(() =>
            {
                foreach (Exam section in Questions)
                {
                    foreach (QuestionBlock child in section.Items)
                    {
                        Question2 res = child.Questions.FirstOrDefault(x => x.Id == key.QuestionId);
                        if (res != null) return res;
                    }
                    if (0 < section.Questions.Count)
                    {
                        Question2 res = section.Questions.FirstOrDefault(x => x.Id == key.QuestionId);
                        if (res != null) return res;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Crée une section par défaut si aucunes sections existe.
        /// </summary>
        /// <returns>La première section</returns>
        public Section2 GetOrCreateDefaultSection()
        {
            // Only when Sections is empty is a section added, with a fresh Guid, a zero counter
            // and the name from the resources; otherwise the existing first section is returned.
            if (Sections.Count == 0) Sections.Add(new Section2() { Id = Guid.NewGuid(), Counter = 0, Name = Properties.Resources.Text_DefaultSection });
            return Sections[0];
        }

        public void DeleteEmptyQuestions()
        {
            // ToList takes a snapshot, so removing entries does not change the sequence being
            // looped over.
            var emptyContainers = Questions.Where(x => x.Questions.Count == 0 && x.Items.Count == 0).ToList();

            for (int i = 0; i < emptyContainers.Count; i++)
            {
                // The removal passes AppState.Instance.SelectedExam as the owner, so the empty
                // containers are found in this exam but removed through the selected exam.
                ExamFactory.RemoveExam(AppState.Instance.SelectedExam, emptyContainers[i]);
            }
        }

        /// <summary>
        /// Récupère le parent d'un enfant
        /// </summary>
        public Task<Exam> FindQuestionOf(object child)
        {
            // Looks only in each container's Items, by reference, and returns the container
            // holding child; direct questions are not searched and null means no match.
            return Task.Run(() =>
            {
                foreach (Exam section in Questions)
                {
                    foreach (object sub in section.Items)
                    {
                        if (child == sub) return section;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Returns the container when item is one of its direct questions, otherwise the Exam3 or
        /// QuestionBlock item that holds it, or null.
        /// </summary>
        public Task<object> FindParentOfItem(Question2 item)
        {
            return Task.Run(() =>
            {
                object res = null;
                foreach (Exam section in Questions)
                {
                    if (0 < section.Questions.Count && section.Questions.FirstOrDefault(x => x == item) != null) return section;
                    foreach (object child in section.Items)
                    {
                        if (child is Exam3 && (child as Exam3).Questions.FirstOrDefault(x => x == item) != null) return child;
                        if (child is QuestionBlock && (child as QuestionBlock).Questions.FirstOrDefault(x => x == item) != null) return child;
                    }
                }
                return res;
            });
        }

        public void MoveItem(Question2 o, object parent, object newParent)
        {
            // Dropping onto a question resolves the target to that question's own container,
            // blocking on the search.
            if (newParent is Question2) newParent = FindParentOfItem(newParent as Question2).Result;
            // Nothing moves when the source is null, the target is the current container or the
            // source container is the question itself.
            if (parent != null && o != null && parent != newParent && parent != o)
            {
                // The question is added to the target first; an Exam target only accepts it when
                // its Items list is empty, and any other target returns before the source is
                // changed.
                if (newParent is Exam3) (newParent as Exam3).Questions.Add(o);
                else if (newParent is QuestionBlock) (newParent as QuestionBlock).Questions.Add(o);
                else if (newParent is Exam && (newParent as Exam).Items.Count == 0) (newParent as Exam).Questions.Add(o);
                else return;

                // Removal from the old container happens only after a successful add.
                if (parent is Exam3) (parent as Exam3).Questions.Remove(o);
                else if (parent is QuestionBlock) (parent as QuestionBlock).Questions.Remove(o);
                else if (parent is Exam) (parent as Exam).Questions.Remove(o);
            }
        }

        /// <summary>
        /// Permet de récupérer une section
        /// </summary>
        /// <param name="id">ID de la section</param>
        /// <returns>La section</returns>
        public Section2 GetSectionById(Guid id)
        {
            Section2 section = Sections.FirstOrDefault(x => x.Id == id);
            // An unknown id falls back to the first section, creating the default one if needed,
            // so the result is not null.
            if (section == null) section = GetOrCreateDefaultSection();
            return section;
        }

        /// <summary>
        /// Lists nodes in depth-first order: the exam, then each container, its blocks each
        /// followed by their questions, then its direct questions; one container with a block of 2
        /// questions and 1 direct question gives 6 entries.
        /// </summary>
        public Task<List<object>> FlattenTree()
        {
            return Task.Run(() =>
            {
                List<object> res = new List<object>();
                res.Add(this);
                foreach (Exam section in Questions)
                {
                    res.Add(section);
                    foreach (QuestionBlock block in section.Items)
                    {
                        res.Add(block);
                        foreach (Question2 question in block.Questions)
                        {
                            res.Add(question);
                        }
                    }
                    foreach (Question2 q in section.Questions)
                    {
                        res.Add(q);
                    }
                }
                return res;
            });
        }
    }
}
