/*
 * Common contract for the output/input boards: each call takes a device address and a one-based
 * channel number. Commands return true on success and fill caches that the Get methods read.
 */
namespace PriteZo
{
    /**
     * 开出开入输出
     * */
    public abstract class OutInput : Com
    {
        public abstract bool GetNumStatus(int addr, int num);

        public abstract bool GetInputStatus(int addr, int num);

        public abstract bool OpenNum(int addr, int num);

        public abstract bool CloseNum(int addr, int num);

        public abstract bool CloseAllNum(int addr);

        public abstract bool OpenAllNum(int addr);

        public abstract bool QueryInput(int addr);

        public abstract bool QueryNum(int addr);

        public abstract bool IsFault(int addr);
    }
}
