/*
 * Holds a dataflow's id and name with status flags, and ToString turns them into a one-line status
 * label.
 */
namespace PS6DataflowConverter
{
    class Dataflow
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsValidated { get; set; }
        public bool IsConverted { get; set; }
        public bool IsConFixed { get; set; }
        public bool HasError { get; set; }

        public Dataflow()
        {

        }

        public Dataflow(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public override string ToString()
        {
            try
            {
                string text = string.Format("({0}) {1}", Id, Name);
                if (IsConverted) text += " - Converted Ok";
                if (IsConFixed) text += " - Connection fixed";
                // The error prefix is added last, so it leads the whole label, as in "!  Error
                // occurred - (7) Sales - Converted Ok".
                if (HasError) text = "!  Error occurred - " + text;
                return text;
            }
            catch (System.Exception)
            {
                return "NA?";
            }

        }
    }
}
