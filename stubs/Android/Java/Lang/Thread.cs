// Stand-in for Java.Lang.Thread: Start runs Run on a thread of its own.
namespace Java.Lang
{
    public class Thread : Object
    {
        private System.Threading.Thread _thread;

        public virtual void Run()
        {
        }

        public void Start()
        {
            _thread = new System.Threading.Thread(Run) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }
    }
}
