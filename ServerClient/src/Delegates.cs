/*
 * Declares the callback signatures shared by the remoting types. Server raises delOnNewUser,
 * delServerTalkToServer and delCommandObj events, and its OrderToServer matches delCommand's
 * parameter list.
 */
using System.Data;

namespace ServerClient
{
    public delegate void delCommand(Command cmd, object parameter, string Identifier, int DS_Main_number);
    public delegate void delCommandObj(object param, string identifier, int DS_Main_number);
    public delegate void delCommsData(CommsInfo info, DataSet Data);
    public delegate void delCommsInfo(CommsInfo info);
    public delegate void delOnNewUser(string UserID);
    public delegate void delOnServerToClient(string Message, DataSet Data, string Identifier);
    public delegate void delServerTalkToServer(string UserID, string Message);
    public delegate void delUserInfo(string UserID);
}
