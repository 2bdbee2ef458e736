/*
 * Carries either a text message or a DataSet between processes. It is marked serializable so
 * remoting copies it by value, and each constructor fills one field and sets the other to null.
 */
using System;
using System.Data;

namespace ServerClient
{
    //tarolo osztaly
    [Serializable()]
    public class CommsInfo
    {
        DataSet _DataMessage;
        string _Message = "";

        public CommsInfo(string Message)
        {
            this._Message = Message;
            this._DataMessage = null;
        }

        public CommsInfo(DataSet DataMessage)
        {
            this._Message = null;
            this._DataMessage = DataMessage;
        }

        //adatok visszaadasa 
        public string Message
        {
            // This is null when the object was built from a DataSet.
            get { return _Message; }
            set { _Message = value; }
        }

        public DataSet DataMessage
        {
            get { return _DataMessage; }
            set { _DataMessage = value; }
        }

    }

}
