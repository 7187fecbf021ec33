/*
 * Pairs a callback with caller data in one object; the public DwgUtil class declares no members.
 */
using System;

namespace AceMgdUtils
{
    internal class MyCallbackData
    {
        public object callback;
        public object userData;

        public MyCallbackData(Action<object> callback, object data)
        {
            this.callback = callback;
            userData = data;
        }
    }

    public class DwgUtil
    {
    }
}
