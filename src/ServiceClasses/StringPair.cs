/*
 * Plain holder of two public string fields: a key and a value.
 */
namespace ExamCreator.ServiceClasses
{
    public class StringPair
    {
        public string Key;
        public string Value;
    }
}
