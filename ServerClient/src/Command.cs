/*
 * Lists the order codes that travel with each request. Server.OrderToServer picks one event per
 * value and silently ignores values it has no case for.
 */
namespace ServerClient
{
    //ezekkel jelezzuk a servernek,hogy mit csináljon
    public enum Command
    {
        /// <summary>
        /// Every member has an explicit number, so reordering or inserting members changes no
        /// existing value; all values in this enum are distinct.
        /// </summary>
        AddHost = 0xADD, //2781
        EditHost = 0xED, //237
        MoveHost = 0x9, //9
        DeleteHost = 0xDE, //222
        CheckHost = 0xCE, //206
        CheckGroup = 0xCF1, //3297
        StartPingProcess = 0xAB1, //2765
        StopPingProcess = 0xAB2, //2766
        EmailNotification = 0xE1, //225
        NetworkNotification = 0xF1, //241
        ServiceSettings = 0xCD1, //3265
        AddGroup = 0xADD1, //44497
        EditGroup = 0xED1, //3793
        DeleteGroup = 0xDE1, //3553
        ClearAlarmLog = 0xCA, //202
        ClearPingLog = 0xC1, //193
        ClearPingStatistics = 0x11, //17
        ErrorMailSend = 0xEE1, //3820
        EmailTest = 0x5,
        Refresh = 0x6,
        ChangeLanguage = 0x7,
        HostAlarmOn = 0x1,
        HostAlarmOff = 0x2,
        GroupAlarmOn = 0x3,
        GroupAlarmOff = 0x4,
        StopTrialPingProcess = 0x8,
        ReloadDbPath = 0x10,
        ServerException = 0x12,
        NetSend = 0x13
    };
}
