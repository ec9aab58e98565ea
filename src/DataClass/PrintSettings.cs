using ExamCreator.ServiceClasses;
using Newtonsoft.Json;

namespace ExamCreator.DataClass
{
    // класс отвечающий за отображение всяческих галочек при печати
    public class PrintSettings
    {
		/// <summary>
		/// Shared instance, created on first access with the constructor defaults.
		/// </summary>
		private static PrintSettings _instance = null;

		public static PrintSettings WindowSettings
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PrintSettings();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Нужен ли набор инструментов при печати
		/// </summary>

		[JsonProperty(PropertyName = "print_properties")]
		public bool printProperties { get; set; }

		/// <summary>
		/// Нужно ли описание вопроса при печати
		/// </summary>
		[JsonProperty(PropertyName = "print_description")]
		public bool printDescription { get; set; }

		/// <summary>
		/// Нужно ли печатать правильные ответы в конце теста
		/// </summary>
		[JsonProperty(PropertyName = "print_answers")]
		public bool printAnswers { get; set; }

		/// <summary>
		/// Нужно ли печатать пояснения в конце теста
		/// </summary>
		[JsonProperty(PropertyName = "print_explanations")]
		public bool printExplanations { get; set; }

		/// <summary>
		/// Нужно ли печатать все варианты теста
		/// </summary>
		[JsonProperty(PropertyName = "print_preview")]
		public bool printPreview { get; set; }

		/// <summary>
		/// Состояние панели печати
		/// </summary>
		[JsonProperty(PropertyName = "wnd_state")]
		public int State { get; set; } = 0;

		/// <summary>
		/// Конструктор класса по умолчанию
		/// </summary>
		public PrintSettings()
		{
			// Defaults when no settings file exists: every print option is on except preview.
			printExplanations = printProperties = true;
			printAnswers = printDescription = true;
			printPreview = false;
		}

		/// <summary>
		/// Прочитать параметры из файла настроек
		/// </summary>
		public void LoadAll()
		{
			try
			{
				if (System.IO.File.Exists(AppPaths.ConfigFilePath))
				{
					string json = System.IO.File.ReadAllText(AppPaths.ConfigFilePath);
					// If the file holds "null" the instance becomes null and the next access
					// builds a fresh default object.
					_instance = JsonConvert.DeserializeObject<PrintSettings>(json);
				}
				else
				{
					// With no file, the current values are written out so a file exists on the
					// next start.
					SaveAll();
				}

			}
			catch { }

		}

		/// <summary>
		/// Записать параметры в файл настроек
		/// </summary>
		public void SaveAll()
		{
			try
			{
				// Writes this object, which is not necessarily the shared instance.
				string itemstr = JsonConvert.SerializeObject(this);
				System.IO.File.WriteAllText(AppPaths.ConfigFilePath, itemstr);
			}
			catch { }
		}
	}
}
