/*
 * Keeps a list of received calls in memory, with the newest call first, and mirrors it to a
 * tab-separated file in the user's documents folder. Initialize_Call_List must run first: it sets
 * the file path, creates the file if needed and loads it through ADD. ADD, KILL and CLEARLIST
 * change the list, renumber it so each entry's cIndex equals its position, and rewrite the whole
 * file through Save_List when autosave is on. FETCH and FETCH_DATA_POST_FORMAT look up an entry by
 * that index and format it as text.
 */
using System.Collections.Generic;
using System.IO;
using System;
namespace EasyHost
{
    public class CallListManager
    {
        /// <summary>
        /// One call record. cIndex is its position in the list, with 0 for the newest, and
        /// Renumber_List resets it after every change.
        /// </summary>
        public struct CallListType
        { 
            public int cIndex;
            public string cDeviceSerial;
            public char cPort;
            public string cYear;
            public string cMonth;
            public string cDay;
            public string cHour;
            public string cMinute;
            public string cNumber;
            public string cDtmfSeqeunces;
        }

        /// <summary>
        /// Scratch record that ADD fills in; AddFirst stores a copy of the struct, so reusing this
        /// field does not change entries already in the list.
        /// </summary>
        private CallListType CallListNode;
        private LinkedList<CallListType> lCallList = new LinkedList<CallListType>();
        /// <summary>
        /// Mirror of lCallList.Count, updated by Initialize_Call_List, ADD, KILL and CLEARLIST.
        /// </summary>
        public int CallsInList = 0;
        private string ListFileName = "";
        /// <summary>
        /// Turned off only while Load_List runs, so that each loaded line does not rewrite the file
        /// it is being read from.
        /// </summary>
        private bool lAutoSave = true;
        /// <summary>
        /// Load_List and Save_List wait while this flag is set, and they hold it while they use the
        /// file.
        /// </summary>
        private bool lFileLocked = false;

        /// <summary>
        /// Other methods depend on ListFileName, which stays empty until this runs, so this must be
        /// called before them.
        /// </summary>
        public void Initialize_Call_List()
        {
            lCallList.Clear();   
            string AppDocumentsFolder = System.Environment.GetFolderPath
        (System.Environment.SpecialFolder.Personal);

            string LogDir = Path.Combine(AppDocumentsFolder, "CID Easy");

            if (Directory.Exists(LogDir) == false)
                Directory.CreateDirectory(LogDir);

            ListFileName = Path.Combine(LogDir, "EASYHOST-CALL-LIST.DTA");

            if (File.Exists(ListFileName) == false)
            {
                System.IO.StreamWriter file;
                file = File.CreateText(ListFileName);
                file.Close();
            }
            // Load_List does not clear the list itself; the Clear call above keeps a second call
            // from loading duplicate entries.
            CallsInList = Load_List();

        }
        private int Load_List()
        {
            while (lFileLocked) 
            {
            }
            lFileLocked = true;

            System.IO.StreamReader file = System.IO.File.OpenText(ListFileName);
            string line = null;
            int count = 0;

            lAutoSave = false;

        while ((line = file.ReadLine()) != null)
        {
            if (line != "")
            {   //C2V1:01234567890	1		2012	11	12	17	12	****************	DTMF SEQ
                // Save_List writes nine fields, each followed by a tab, so a saved line splits
                // into ten parts with an empty last part, which gives an upper bound of 9. Lines
                // with any other count are skipped.
                string[] fields = line.Split(Convert.ToChar(9));
                if (fields.GetUpperBound(0) == 9)
                {
                    // ADD inserts at the front; Save_List writes oldest first, so the newest call
                    // read last comes back at index 0.
                    ADD(fields[0],
                        fields[1].ToCharArray()[0],
                        fields[2],
                        fields[3], 
                        fields[4],
                        fields[5],
                        fields[6],
                        fields[7],
                        fields[8]);
                    count++;
                }
            }
        }
            file.Close();
            lAutoSave = true;
            lFileLocked = false;
            return count;
        }
        /// <summary>
        /// Rewrites the whole file with one tab-separated line per call, oldest first, each line
        /// ending in a tab. It always returns 0.
        /// </summary>
        public int Save_List()
        {
            while (lFileLocked)
            {
            }
            lFileLocked = true;

            FileInfo CallListFile = new FileInfo(ListFileName);
            StreamWriter CallListFileSW = CallListFile.CreateText();
            // Starts at the oldest entry and walks back toward the front, so the newest call is
            // written last.
            LinkedListNode<CallListType> Node = lCallList.Last;
            CallListType SaveBuf;
            String NewData = "";

            while (Node != null)
            {
                SaveBuf = Node.Value;
                NewData = SaveBuf.cDeviceSerial +
                          Convert.ToChar(9) +
                          SaveBuf.cPort +
                          Convert.ToChar(9) +
                          SaveBuf.cYear +
                          Convert.ToChar(9) +
                          SaveBuf.cMonth + 
                          Convert.ToChar(9) + 
                          SaveBuf.cDay + 
                          Convert.ToChar(9) +
                          SaveBuf.cHour +
                          Convert.ToChar(9) +
                          SaveBuf.cMinute +
                          Convert.ToChar(9) +
                          SaveBuf.cNumber +
                          Convert.ToChar(9) +
                          SaveBuf.cDtmfSeqeunces +
                          Convert.ToChar(9);
                CallListFileSW.WriteLine(NewData);
                Node = Node.Previous;
            }
            CallListFileSW.Close();
            
            lFileLocked = false;

            return 0;
        }

        public int ADD(string sDeviceSerial, Char sPort, string sYear, string sMonth, string sDay, string sHour, string sMinute, string sNumber, string sDtmfSequences)
        {
            // This value is only temporary, because Renumber_List below sets the new front entry's
            // cIndex to 0 and moves every older entry up by one.
            CallListNode.cIndex = lCallList.Count;
            CallListNode.cDeviceSerial = sDeviceSerial;
            CallListNode.cPort = sPort;
            CallListNode.cYear = sYear;
            CallListNode.cMonth = sMonth;
            CallListNode.cDay = sDay;
            CallListNode.cHour = sHour;
            CallListNode.cMinute = sMinute;
            CallListNode.cNumber = sNumber;
            CallListNode.cDtmfSeqeunces = sDtmfSequences;

            lCallList.AddFirst(CallListNode);
            
            Renumber_List();
            if (lAutoSave) Save_List();
        
            // The value returned is the list size after the insert.
            CallsInList = lCallList.Count;

            return CallsInList;
        }
        /// <summary>
        /// Returns "_PV:3_" followed by the serial, port, month, day, hour, minute, number and DTMF
        /// field, joined with underscores. The year is not included. For a bad index, it returns an
        /// error text that shows the index.
        /// </summary>
        public string FETCH(int Index)
        {
            string DataBack = "NO DATA/INVALID INDEX :[" + Convert.ToString(Index) + "]";
            LinkedListNode<CallListType> FetchNode = Find_By_Index(Index);

            if (FetchNode != null)
            {
                CallListType FetchBuf = FetchNode.Value;
                String DevSer = FetchBuf.cDeviceSerial, Num;
                while (DevSer.Length < 16) DevSer += " ";
                Num = FetchBuf.cNumber;
                while (Num.Length < 25) Num += " ";
                DataBack =
                    "_PV:3_" +
                    //IM200A:17	1		2012	11	12	17	12	****************	DTMF SEQ
                    DevSer + "_" +
                    FetchBuf.cPort + "_" +
                    FetchBuf.cMonth + "_" +
                    FetchBuf.cDay + "_" +
                    FetchBuf.cHour + "_" +
                    FetchBuf.cMinute + "_" +
                    Num + "_" +
                    FetchBuf.cDtmfSeqeunces;
            }
            return DataBack;
        }

        /// <summary>
        /// Fills a user template. Token matching ignores case, and every occurrence of each token
        /// is replaced.
        /// </summary>
        public string FETCH_DATA_POST_FORMAT(int Index, string tformat)
        {
            LinkedListNode<CallListType> FetchNode = Find_By_Index(Index);

            var sTokenMarkers = new string[]    { "<CallerNumber>", 
                                                  "<DeviceSerial>", 
                                                  "<InputPort>", 
                                                  "<Year>", 
                                                  "<Month>", 
                                                  "<Day>", 
                                                  "<Hour>", 
                                                  "<Minute>"};
                                

            string DataBack = "NO DATA/INVALID INDEX";
            string TempBack = tformat;

            string Replace = "";
            int i = 0;
            int TokenIndex = 0;

            if (FetchNode != null)
            {
                CallListType FetchBuf = FetchNode.Value;

                // Replaces the tokens one type at a time, in array order. It returns the template
                // with every token filled in, or the error text if the index is not found.
                for (i = 0; i < sTokenMarkers.Length; i++)
                {
                    TokenIndex = 0;
                    // The search is done on uppercase copies, so "<callernumber>" matches too. The
                    // position found is used on the original string.
                    while ((TokenIndex = TempBack.ToUpper(new System.Globalization.CultureInfo("en-US", false)).IndexOf
                                 (sTokenMarkers[i].ToUpper(new System.Globalization.CultureInfo("en-US", false)), TokenIndex)) >= 0)
                    {
                        TempBack = TempBack.Remove(TokenIndex, sTokenMarkers[i].Length);

                        switch (i)
                        {
                            case 0: Replace = FetchBuf.cNumber; break;
                            case 1: Replace = FetchBuf.cDeviceSerial; break;
                            case 2: Replace = Convert.ToString(FetchBuf.cPort); break;
                            case 3: Replace = FetchBuf.cYear; break;
                            case 4: Replace = FetchBuf.cMonth; break;
                            case 5: Replace = FetchBuf.cDay; break;
                            case 6: Replace = FetchBuf.cHour; break;
                            case 7: Replace = FetchBuf.cMinute; break;
                        }
                        TempBack = TempBack.Insert(TokenIndex, Replace);
                        // Searching again after the inserted text means that a value which itself
                        // contains a token is not expanded again.
                        TokenIndex += Replace.Length;
                    }

                }
                DataBack = TempBack;
            }
            return DataBack;
            
        }





        public string KILL(int Index)
        {
            string DataBack = "NO DATA/INVALID INDEX :[" + Convert.ToString(Index) + "]";
            LinkedListNode<CallListType> KillNode = Find_By_Index(Index);

            if (KillNode != null)
            {
                // Takes the entry's FETCH text before the node is removed, so the caller gets the
                // deleted record back.
                DataBack = FETCH(Index);
                lCallList.Remove(KillNode);
                // Every entry behind the removed one moves down by one index, so a stored index
                // may point to a different call after a KILL.
                Renumber_List();
                if (lAutoSave) Save_List();
            }
            CallsInList = lCallList.Count;

            return DataBack;
        }
        /// <summary>
        /// Empties the list and its file.
        /// </summary>
        public void CLEARLIST()
        {
            lCallList.Clear(); 
            CallsInList = 0;
            // The file is emptied only while autosave is on. Save_List then truncates it and
            // writes no lines.
            if (lAutoSave) Save_List();
        }


        /// <summary>
        /// Value returns a copy of the struct, so each record is changed in a local copy and then
        /// written back to its node.
        /// </summary>
        private void Renumber_List()
        {
            LinkedListNode<CallListType> ReNumberNode = lCallList.First;
            CallListType ReNumberBuf;
            int i = 0;

            while (ReNumberNode != null)
            {
                ReNumberBuf = ReNumberNode.Value;
                ReNumberBuf.cIndex = i;
                ReNumberNode.Value = ReNumberBuf;
                i++;
                ReNumberNode = ReNumberNode.Next;
            }
        }


        /// <summary>
        /// A linear scan from the newest entry. Because of Renumber_List, this finds the entry at
        /// that position, and it returns null for any negative index or an index at or past the
        /// count.
        /// </summary>
        private LinkedListNode<CallListType> Find_By_Index(int Index)
        {
            LinkedListNode<CallListType> SearchNode = lCallList.First;
            LinkedListNode<CallListType> Found = null;

            while (Found == null && SearchNode != null)
            {
                if (SearchNode.Value.cIndex == Index)
                {
                    Found = SearchNode;
                }
                else
                {
                    SearchNode = SearchNode.Next;
                }
            }
            return Found;
        }
    }
}
