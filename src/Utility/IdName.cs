/*
 * Pairs an integer id with a name; ToString returns the name, so list controls display it.
 */
namespace MyStuff.Utility
{
    public class IdName
    {
        public IdName(int id, string name) { Id = id; Name = name; }

        public int Id { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
