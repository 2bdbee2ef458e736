/*
 * Builds the service's per-language message text and holds a few helpers and types used by the
 * backup service class. FillMessageTables adds a Russian and an English table to the shared
 * dataSet, each with a single row whose columns are message templates carrying %name% tokens.
 * XorTransform is its own inverse: feeding its output back in with the same key returns the input,
 * within the code-point limits noted at its loop. The static fields hold shared task state next to
 * separate lock objects, and DEBUG and TRACE are defined so conditional Debug and Trace calls
 * compile in this file.
 */
#define DEBUG
#define TRACE

using Ionic.Zip;
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using System.Data.SqlClient;
using System.Data;
using System.Net.Mail;
using System.Net.Sockets;


namespace Aldaro
{
    /// <summary>
    /// Callback signature taking the sender and an integer ID; any handler assigned to it must take
    /// (object, int) and return nothing.
    /// </summary>
    public delegate void _onPingComeBack(object sender, int ID);
    /// <summary>
    /// Основной класс службы.
    /// </summary>
    public partial class Aldaro : ServiceBase
    {


        /// <summary>
        /// Объект класса, обеспечивающий потокобезопасную блокировку и освобождение доступа к разделяемым данным между потоками.
        /// </summary>
        public static object locker_DS_Service_Settings = new object();

        /// <summary>
        /// Структура, содержащая текущее состояние задачи резервного копирования.
        /// </summary>
        public static DataSet DS_CurrentTaskStatus = null;
        /// <summary>
        /// Объект класса, обеспечивающий потокобезопасную блокировку и освобождение доступа к разделяемым данным между потоками.
        /// </summary>
        public static object locker_DS_CurrentTaskStatus = new object();
        /// <summary>
        /// Целочисленная переменная, содержащая номер главного задания (0 - не существует, 1 иначе).
        /// </summary>
        public static int DS_Main_Number = 0;


        /// <summary>
        /// Creates the message schema and data in one pass: columns first, then one row per
        /// language filled by column name. The column names are the lookup keys, so renaming one
        /// here means renaming it in both tables and in every reader.
        /// </summary>
        private void FillMessageTables()
        {
            // DataTableCollection.Add throws DuplicateNameException when a table with this name
            // already exists, so this method may run only once per dataSet.
            dataSet.Tables.Add("ru-RU");
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message1", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message2", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message3", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message4", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message5", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message6", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message7", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message8", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message9", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message10", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message11", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message12", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message13", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message14", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message15", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message16", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message17", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message18", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message19", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message20", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message21", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message22", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message23", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message24", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message25", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message26", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("CRL_Message27", typeof(String));

            // Status texts come in four levels, from full success (1) down to not done (4).
            dataSet.Tables["ru-RU"].Columns.Add("Status_Message1", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("Status_Message2", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("Status_Message3", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("Status_Message4", typeof(String));

            dataSet.Tables["ru-RU"].Columns.Add("Email_Message1", typeof(String));

            dataSet.Tables["ru-RU"].Columns.Add("SMS_Message1", typeof(String));
            dataSet.Tables["ru-RU"].Columns.Add("SMS_Message2", typeof(String));

            // NewRow gives a detached row shaped like the table's columns; it holds values but is
            // not part of the table until Rows.Add below.
            DataRow myDataRow = dataSet.Tables["ru-RU"].NewRow();

            // The %...% tokens are stored as literal text and are not replaced here; a caller must
            // substitute them, for example %step% and %steps% in CRL_Message3 giving "step 2 out
            // of 5".
            myDataRow["CRL_Message1"] = "Cессиия запущена";
            myDataRow["CRL_Message2"] = "Невозможно создать папку:";
            myDataRow["CRL_Message3"] = "Выполняется этап  %step% из %steps%.";
            myDataRow["CRL_Message4"] = "Удаляю из бекапа файлы несуществующие в источнике...";
            myDataRow["CRL_Message5"] = "Сканирую источник...";
            myDataRow["CRL_Message6"] = "Копирую файлы...";
            myDataRow["CRL_Message7"] = "Удаляю файлы из источника...";
            myDataRow["CRL_Message8"] = "Невозможно удалить файл %filename%";
            myDataRow["CRL_Message9"] = "Прервано пользователем";
            myDataRow["CRL_Message10"] = "Удаляю пустые папки из резервной копии...";
            myDataRow["CRL_Message11"] = "Сессия завершена";
            myDataRow["CRL_Message12"] = "Всего файлов: %numfiles%, обработано файлов: %totalfiles%.";
            myDataRow["CRL_Message13"] = "Ошибка:";
            myDataRow["CRL_Message14"] = "Удаляю пустые папки из источника...";
            myDataRow["CRL_Message15"] = "Сканирую резервную копию...";
            myDataRow["CRL_Message16"] = "Сканирую папки...";
            myDataRow["CRL_Message17"] = "Восстановление... этап %step% из %steps%";
            myDataRow["CRL_Message18"] = "Копирую данные c FTP...";
            myDataRow["CRL_Message19"] = "Копирую данные на FTP...";
            myDataRow["CRL_Message20"] = "Отказано в доступе (исходный файл: %sourcefile%, конечный файл: %destinationfile%)";
            // This template carries three tokens, %errorcode%, %sourcefile% and %destinationfile%,
            // and the English one uses the same three, so one substitution step works for both
            // languages.
            myDataRow["CRL_Message21"] = "Код ошибки: %errorcode% (исходный файл: %sourcefile%, конечный файл: %destinationfile%)";
            myDataRow["CRL_Message22"] = "Упаковываю файлы...";
            myDataRow["CRL_Message23"] = "Распаковываю файлы...";
            myDataRow["CRL_Message24"] = "Сканирую FTP...";
            myDataRow["CRL_Message25"] = "Удаляю с FTP файлы несуществующие в источнике...";
            myDataRow["CRL_Message26"] = "Удаляю пустые папки c FTP...";
            myDataRow["CRL_Message27"] = "Невозможно получить доступ к архиву, использован некорректный пароль";

            myDataRow["Status_Message1"] = "Выполнено";
            myDataRow["Status_Message2"] = "Выполнено c предупреждениями";
            myDataRow["Status_Message3"] = "Выполнено частично";
            myDataRow["Status_Message4"] = "Не выполнено";

            myDataRow["Email_Message1"] = "EMAIL ERROR (%text%)";

            // The recipient token is spelled %recepient% in both tables; substitution code has to
            // match that exact spelling or the token is left in the text.
            myDataRow["SMS_Message1"] = "SMS ERROR (получатель: %recepient%, текст: %text%)";
            myDataRow["SMS_Message2"] = "SMS ERROR (%text%)";



            // Adding the row only after every field is set means the table is never seen with a
            // partly filled message row.
            dataSet.Tables["ru-RU"].Rows.Add(myDataRow);


            // The English table repeats the Russian column set name for name, so a column name
            // chosen by a caller resolves in whichever table is picked.
            dataSet.Tables.Add("en-US");
            dataSet.Tables["en-US"].Columns.Add("CRL_Message1", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message2", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message3", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message4", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message5", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message6", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message7", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message8", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message9", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message10", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message11", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message12", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message13", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message14", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message15", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message16", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message17", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message18", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message19", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message20", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message21", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message22", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message23", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message24", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message25", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message26", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("CRL_Message27", typeof(String));

            dataSet.Tables["en-US"].Columns.Add("Status_Message1", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("Status_Message2", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("Status_Message3", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("Status_Message4", typeof(String));

            dataSet.Tables["en-US"].Columns.Add("Email_Message1", typeof(String));

            dataSet.Tables["en-US"].Columns.Add("SMS_Message1", typeof(String));
            dataSet.Tables["en-US"].Columns.Add("SMS_Message2", typeof(String));

            // A separate row is needed because a DataRow belongs to the table that created it and
            // cannot be added to another table.
            DataRow myDataRow2 = dataSet.Tables["en-US"].NewRow();

            myDataRow2["CRL_Message1"] = "Session started";
            myDataRow2["CRL_Message2"] = "Unable to create the folder:";
            myDataRow2["CRL_Message3"] = "Performing step %step% out of %steps%.";
            myDataRow2["CRL_Message4"] = "Removing files that do not exist in the source from the backup copy...";
            myDataRow2["CRL_Message5"] = "Scanning the source...";
            myDataRow2["CRL_Message6"] = "Copying files...";
            myDataRow2["CRL_Message7"] = "Deleting files from the source...";
            myDataRow2["CRL_Message8"] = "Unable to delete the file %filename%";
            myDataRow2["CRL_Message9"] = "Interrupted by the user";
            myDataRow2["CRL_Message10"] = "Removing empty folders from the backup copy...";
            myDataRow2["CRL_Message11"] = "Session finished";
            myDataRow2["CRL_Message12"] = "All files: %numfiles%, processed files: %totalfiles%.";
            myDataRow2["CRL_Message13"] = "Error:";
            myDataRow2["CRL_Message14"] = "Removing empty folders from the source...";
            myDataRow2["CRL_Message15"] = "Scanning the backup copy...";
            myDataRow2["CRL_Message16"] = "Scanning the folders...";
            myDataRow2["CRL_Message17"] = "Restoring... step %step% out of %steps%";
            myDataRow2["CRL_Message18"] = "Copying data from FTP...";
            myDataRow2["CRL_Message19"] = "Copying data to FTP...";
            myDataRow2["CRL_Message20"] = "Access denied (source file: %sourcefile%, destination file: %destinationfile%)";
            myDataRow2["CRL_Message21"] = "Error code: %errorcode% (source file: %sourcefile%, destination file: %destinationfile%)";
            myDataRow2["CRL_Message22"] = "Packing files…";
            myDataRow2["CRL_Message23"] = "Unpacking files...";
            myDataRow2["CRL_Message24"] = "Scanning FTP...";
            myDataRow2["CRL_Message25"] = "Removing files that do not exist in the source from FTP...";
            myDataRow2["CRL_Message26"] = "Removing empty folders from FTP...";
            myDataRow2["CRL_Message27"] = "Impossible to access the archive file, an invalid password is used";


            myDataRow2["Status_Message1"] = "Done";
            myDataRow2["Status_Message2"] = "Done with warnings";
            myDataRow2["Status_Message3"] = "Done partially";
            myDataRow2["Status_Message4"] = "Not done";

            // The email text and the second SMS text are the same in both languages; only the
            // %text% token changes their output.
            myDataRow2["Email_Message1"] = "EMAIL ERROR (%text%)";

            myDataRow2["SMS_Message1"] = "SMS ERROR (recipient: %recepient%, text: %text%)";
            myDataRow2["SMS_Message2"] = "SMS ERROR (%text%)";

            // After this call the dataSet holds both tables with exactly one row each.
            dataSet.Tables["en-US"].Rows.Add(myDataRow2);

        }

        /// <summary>
        /// Вспомогательная функция для шифрования/дешифрования данных.
        /// </summary>
        /// <param name="text">Строка, которая будет зашифровываться/дешифроваться</param>
        /// <param name="key">Цифровой ключ, использующийся при шифровании/дешифровании</param>
        /// <returns>Строка (зашифрованный/расшифрованный текст) полученный из входной строки</returns>
        private string XorTransform(string text, int key) // Здесь text - текст для шифрования или расшифрования
        {
            // Builds the result one character at a time; an empty input skips the loop and returns
            // an empty string.
            string s = "";
            // A null text fails here on Length, before any output is built.
            for (int i = 0; i < text.Length; i++)
            {
                // Converting a char gives its UTF-16 code unit, a value from 0 to 65535.
                int k = Convert.ToInt32(text[i]);
                // Example: 'A' is 65, and with key 3 gives 65 ^ 3 = 66, which is 'B'; running 'B'
                // through again gives 66 ^ 3 = 65, back to 'A'.
                k = k ^ key;
                // Char.ConvertFromUtf32 throws ArgumentOutOfRangeException when k is negative,
                // above 0x10FFFF, or in the surrogate range 0xD800 to 0xDFFF, so a negative key or
                // input containing surrogate halves can end the call with an exception instead of
                // a string.
                s = s + Char.ConvertFromUtf32(k);
            }
            // For keys and text inside those limits the output has exactly as many characters as
            // the input.
            return s;
        }


        /// <summary>
        /// Перечисление, содержащее типы завершения работы системы.
        /// </summary>
        public enum ShutdownType
        {
            /// <summary>
            /// Zero is also the default value of this enum, so an uninitialised ShutdownType field
            /// reads as LogOf.
            /// </summary>
            LogOf = 0,
            Shutdown = 1,
            Reboot = 2,
            /// <summary>
            /// The values are not consecutive, 8 follows 2, so code must not step through them by
            /// index or assume a range of 0 to 3.
            /// </summary>
            PowerOf = 8,
        }

        /// <summary>
        /// Sequential layout with Pack = 1 removes all padding: PrivilegeCount is at offset 0, Luid
        /// at offset 4 and Attributes at offset 12, 16 bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokenPrivileges
        {
            /// <summary>
            /// Count of entries that follow; the struct has room for one Luid and Attributes pair
            /// only.
            /// </summary>
            public int PrivilegeCount;

            /// <summary>
            /// Held as a single 64-bit value; with Pack = 1 it starts at offset 4 rather than being
            /// aligned to 8, which changing Pack would alter.
            /// </summary>
            public Int64 Luid;

            /// <summary>
            /// Last field at offset 12; reordering fields shifts offsets because the layout follows
            /// declaration order.
            /// </summary>
            public int Attributes;
        }


    }
}
