/*
 * Moves data between this computer and a Windows CE handheld over RAPI. It waits for a start
 * marker file on the device, pulls the device's SQL Server CE database terminal.sdf into the
 * working folder, and edits that copy. Export loads products from a separated text file into the
 * database, and Import writes scanned codes or document lines from it into a text file. The edited
 * database is then compacted, pushed back under a temporary name and swapped into place, and an
 * empty ".end" marker file tells the device the transfer is over. SQLConnection, SQLCommand and
 * DRKonfig are shared, so OpenDB must run before ReadConfig, and ReadConfig before any code that
 * reads DRKonfig columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using OpenNETCF.Desktop;
using OpenNETCF.Desktop.Communication;
using System.Threading;
using System.Data;
using System.Security.AccessControl;
using System.Security;


namespace ciph8000
{
    class CodeFiles
    {
        private string Title = "Sterownik programu TELNELIX Kolektor CE";
        /// <summary>
        /// Field separator for every text file read or written; tab by default, replaced by the
        /// second character of the second argument, so "/;" gives ";".
        /// </summary>
        public string Sep = "\t";
        /// <summary>
        /// Decimal separator used in text files. The conversion code always splits or joins on ','
        /// on the database side, so it expects the current culture to write and parse decimals with
        /// a comma.
        /// </summary>
        public string DecSep = ".";
        /// <summary>
        /// Input file for Export and output file for Import; GM replaces both names when WFMagDos
        /// is set.
        /// </summary>
        private String Produkty = "produkty.txt";
        private String Kody = "kody.txt";
        /// <summary>
        /// Folder on the device holding the database and all marker files; every remote path is
        /// built by appending a file name to it.
        /// </summary>
        private String Path = "\\Flash Disk\\Telnelix_Soft\\";
        /// <summary>
        /// Running counter written as the fifth column of each inserted product. It starts at 0, so
        /// the first product gets 1, and every value stays positive, apart from the id &lt; 0 rows
        /// NewArticleDB collects.
        /// </summary>
        private int ID = 0;

        /// <summary>
        /// Set when the executable is named download.exe. It changes the file names (GM), the line
        /// formats (GMConver) and how the command line is read.
        /// </summary>
        private bool WFMagDos = false;
        /// <summary>
        /// Set only by "/test" as the second argument; it changes only the dialog MsgErr shows.
        /// </summary>
        private bool Test = false;

        /// <summary>
        /// Taken from konfig column 8 in ExportDB; when it is 1, products whose first price is zero
        /// or less are skipped.
        /// </summary>
        private bool OnlyPlus = false;

        private int[] Win = { 185, 230, 234, 179, 241, 243, 156, 191, 159, 165, 198, 202, 163, 209, 211, 140, 175, 143 };
        private int[] Lat = { 165, 134, 169, 136, 228, 162, 152, 190, 171, 164, 143, 168, 157, 227, 224, 151, 189, 141 };
        private int[] Maz = { 134, 141, 145, 146, 164, 162, 158, 167, 166, 143, 149, 144, 156, 165, 163, 152, 161, 160 };
        private int[] Pol = { 97, 99, 101, 108, 110, 111, 115, 122, 122, 65, 67, 69, 76, 78, 79, 83, 90, 90 };

        /// <summary>
        /// Created by OpenDB and reused by every database method. Because one command object is
        /// shared, parameter sets are cleared before a new set is added.
        /// </summary>
        SqlCeConnection SQLConnection;
        SqlCeCommand SQLCommand;
        /// <summary>
        /// Reader left positioned on the first konfig row by ReadConfig; ExportDB, ExportExtraEanDB
        /// and NewArticleDB read its columns by index while it stays open.
        /// </summary>
        SqlCeDataReader DRKonfig = null;

        
        /// <summary>
        /// The constructor runs the whole transfer: arg[0] chooses "/e" (Export) or "/i" (Import),
        /// the second argument is a field separator or "/test", and the third is a decimal
        /// separator.
        /// </summary>
        public CodeFiles(String[] arg)
        {
            if (arg.Length > 1)
                if (arg[1] == "/test") Test = true;

            // weryfikacja czy jest wymagany plik
            if (!File.Exists("OpenNETCF.Desktop.Communication.dll"))
            {
                // The DLL is looked for in the current working folder; without it nothing else
                // runs.
                MessageBox.Show("Brak pliku: OpenNETCF.Desktop.Communication.dll", Title);
                return;
            }

            // Splitting on both slash kinds leaves the file name as the last piece. The comparison
            // is case-sensitive, so only the exact name "download.exe" switches the mode.
            string[] wyr = Application.ExecutablePath.Split(new char[] { '\\', '/' });
            if (wyr[wyr.Length - 1] == "download.exe")
                WFMagDos = true;

            // Started with no arguments, the program only shows an information box and transfers
            // nothing.
            if (arg.Length < 1)
            {
                if(!WFMagDos)
                    MessageBox.Show("Program do komunikacji dla kolektorów WINDOWS CE\n\nCopyright (c) Telnelix Soft sp. z o.o.", Title);
                else MessageBox.Show("Program do komunikacji dla kolektorów WINDOWS CE i WF-MAG-DOS\n\nCopyright (c) Telnelix Soft sp. z o.o.", Title);

                return;
            }

            // GM must run before Export or Import, because it replaces the file names they use.
            GM();
            // ustawienia dla WF-Mag-DOS
            if (WFMagDos)
            {
                // In this mode arg[0] is ignored: any second argument selects Export and none
                // selects Import, and the separators keep their defaults.
                if (arg.Length > 1) Export();
                else Import();
                return;
            }

            // 48–57 are the codes of '0'–'9'. When the character after the slash is not a digit,
            // the argument is a separator: "/;" sets Sep to ";", "/test" is accepted and leaves
            // Sep unchanged, and "/5" is ignored.
            if (arg.Length > 1)
                if (arg[1][1] < 48 || arg[1][1] > 57) //ie jest liczba po /
                {
                    // Only a slash plus one character, or "/test", is allowed; "/ab" stops the
                    // program with an error.
                    if (arg[1].Length != 2 && arg[1] != "/test")
                    {
                        MessageBox.Show("Błędny 2-parametr. Powinien to być separator poprzedzony sleszem np: ciph8000.exe /e /;  (dymyślnie jest TAB)", Title);
                        return;
                    }
                    if (arg[1] != "/test") 
                        Sep = arg[1].Substring(1, 1);
                }

            if (arg.Length > 2)
            {
                // The third argument uses the same digit test but no length check; "/," sets
                // DecSep to ",".
                if (arg[2][1] < 48 || arg[2][1] > 57)
                    DecSep = arg[2].Substring(1, 1);
            }

            // Any other first argument matches neither test, so the constructor ends without a
            // transfer.
            if (arg[0] == "/e" || arg[0] == "/E") Export();
            if (arg[0] == "/i" || arg[0] == "/I") Import();
        }

        /// <summary>
        /// Only in WFMagDos mode it points Produkty at AXED/cennik.txt and renames Kody; otherwise
        /// the defaults stay.
        /// </summary>
        private void GM()
        {
            if (WFMagDos)
            {
                Produkty = "AXED/cennik.txt";
                Kody = "a";
            }
        }

        /// <summary>
        /// Order matters: wait for the device's produkty.start marker, prepare the input file, pull
        /// the database, load products and extra codes, close the connection, push the database
        /// back, and finally signal with produkty.end.
        /// </summary>
        public void Export()
        {
            RAPI R = new RAPI();
            if (!InitConnect(R, "produkty.start")) return;
            if (!OtherGM(false)) return;
            CopyFromDevice(R);

            if (!OpenDB()) return;
            if (!ExportDB()) return;
            ExportExtraEanDB();
            // The connection is closed before CopyToDevice, because that method compacts, deletes
            // and renames the local .sdf file.
            SQLConnection.Close();
            CopyToDevice(R);

            // The marker is an empty file; only its existence on the device matters. The local
            // copy is deleted once it has been pushed.
            StreamWriter sw = (StreamWriter)OpenFile("produkty.end", 'W', false);
            if (sw == null) return;
            sw.Close();
            Thread.Sleep(100);
            R.CopyFileToDevice("produkty.end", Path + "produkty.end", true);
            Thread.Sleep(100);
            if (!DeleteFile("produkty.end")) return;
            R.Disconnect();
        }

        /// <summary>
        /// Waits for kody.start, pulls the database, writes the records to kody.$$$ and renames it
        /// to Kody. It collects new products, pushes the possibly trimmed database back, signals
        /// with kody.end, and lastly moves kody.txt into DCOLL when that folder exists.
        /// </summary>
        public void Import()
        {
            RAPI R = new RAPI();
            bool under = false;
            if (!InitConnect(R, "kody.start")) return;

            CopyFromDevice(R);
            if (!OpenDB()) return;

            bool IsRec = false;
            if (!ImportDB(out IsRec)) return;
            // The old Kody file is replaced only when at least one record was written; with no
            // records it is left as it was.
            if (IsRec)// skasuj stara baze lub ustaw nazwe pliku jako kody.txt
            {
                if (File.Exists(Kody)) if (!DeleteFile(Kody)) return;
                if (File.Exists("kody.$$$")) if (!MoveFile("kody.$$$", Kody)) return;
                // Checks that the rename really produced the file, since a rename failure may
                // already have been reported but not caught here.
                if (!File.Exists(Kody))
                { 
                    MessageBox.Show("Błąd zamiany nazwy pliku KODY.$$$ -> " + Kody.ToUpper(), "TELNELIX kolektor CE");
                    return; 
                }
            }
            NewArticleDB();
            SQLConnection.Close();
            CopyToDevice(R);

            StreamWriter sw = (StreamWriter)OpenFile("kody.end", 'W', false);
            if (sw == null) return;
            sw.Close();
            Thread.Sleep(100);
            R.CopyFileToDevice("kody.end", Path + "kody.end", true);
            Thread.Sleep(100);
            if(!DeleteFile("kody.end")) return;
            R.Disconnect();
            Thread.Sleep(300);
            if (!under) OtherGM(true);
        }

        /// <summary>
        /// GetDeviceSystemInfo runs before Connect, so a missing or unsynchronised device throws
        /// here and the transfer stops with a message.
        /// </summary>
        private bool InitConnect(RAPI R, string FileName)
        {
            SYSTEM_INFO S;
            try
            {
                R.GetDeviceSystemInfo(out S);
                R.Connect();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sprawdź, czy ActiveSync jest włączony i zsynchronizowany, oraz czy w Windows Eksplorerze widoczny jest kolektor - (Urządzenie Przenośne), (" + ex.Message.Trim() + ")", "TELNELIX kolektor CE");
                return false;
            }

            // czekam i kasuje semafor
            bool IsSem = false;
            // Polls five times, one second apart, for the marker file. Deleting it consumes the
            // request. A failed delete sends the error marker and also ends the loop with IsSem
            // still false, so the "not responding" message follows.
            for (int i = 0; i < 5; i++ )
            {
                if (R.DeviceFileExists(Path + FileName))
                {
                    try
                    {
                        R.DeleteDeviceFile(Path + FileName);
                        IsSem = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Błąd kasowania semafora, powtórz transmisje (" + ex.Message.Trim() + ")", "TELNELIX kolektor CE");
                        SendErr();
                    }
                    break;
                }
                Thread.Sleep(1000);
            }

            if (!IsSem)
            {
                // The hint text depends on which marker was awaited: kody.start for Import,
                // anything else for Export.
                string Opcja = FileName.Equals("kody.start") ? "Wyslij kody " : "Wczytaj produkty";
                string Klawisz = FileName.Equals("kody.start") ? "<Wyślij>" : "<Wczytaj>";
                MessageBox.Show("Program na kolektorze nie odpowiada, sprawdź czy jesteś w opcji " + Opcja + " i czy wcisnąłeś klawisz " + Klawisz, "TELNELIX kolektor CE");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only when a DCOLL folder exists in the working folder, and uses the fixed names
        /// kody.txt and produkty.txt, not the Kody and Produkty fields. Import moves kody.txt over
        /// DCOLL/mgr_a.txt; Export replaces produkty.txt with a copy of DCOLL/mgs_a.txt.
        /// </summary>
        private bool OtherGM(bool Import)
        {
            if (Directory.Exists("DCOLL"))
            {
                if (Import)
                {
                    if (File.Exists("DCOLL/mgr_a.txt")) if (!DeleteFile("DCOLL/mgr_a.txt")) return false;
                    if (!MoveFile("kody.txt", "DCOLL/mgr_a.txt")) return false;
                }
                else
                {
                    if (File.Exists("produkty.txt")) if (!DeleteFile("produkty.txt")) return false;
                    if (!File.Exists("DCOLL/mgs_a.txt"))
                    {
                        MessageBox.Show("Brak pliku: DCOLL\\MGS_A.TXT z towarami !", Title, MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
                        return false;
                    }
                    // The source file is copied, so DCOLL\mgs_a.txt stays for a transfer that
                    // has to be repeated.
                    if (!CopyFile("DCOLL/mgs_a.txt", "produkty.txt")) return false;
                }
            }
            // Without DCOLL the method does nothing but this pause and returns true.
            Thread.Sleep(200);

            return true;
        }
        // kopiuje TERMINAL.SDF do sterownika
        private bool CopyFromDevice(RAPI R)
        {
            // odczekac 10s - moze zestak wyciagniety
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                try
                {
                    // Copies the device's Path\terminal.sdf to terminal.sdf in the working folder,
                    // which is the file OpenDB opens.
                    R.CopyFileFromDevice("terminal.sdf", Path + "terminal.sdf", true);
                }

                catch (Exception ex)
                {
                    // Up to 100 tries with a 100 ms pause before each, about 10 seconds in all;
                    // only the last failure is reported and sends the error marker.
                    if (i == 99)
                    {
                        MessageBox.Show("Błąd kopiowania pliku: TERMINAL.SDF, powtórz transmisje (" + ex.Message.Trim() + ")", "TELNELIX kolektor CE");
                        SendErr();
                        return false;
                    }
                    continue;
                }                
                break;
            }
            return true;
        }
        // zerowanie bazy z produktami
        // wczytanie produktow
        private bool ExportDB()
        {
            if (!ReadConfig()) return false;

            try
            {
                // Column 3 equal to 0 means a full reload: both product tables are emptied first.
                // Any other value adds to the rows already there.
                OnlyPlus = DRKonfig.GetInt32(8) == 1 ? true : false;
                if (DRKonfig.GetInt32(3) == 0)
                {
                    SQLCommand.CommandText = "delete from produkty";
                    SQLCommand.ExecuteNonQuery();
                    SQLCommand.CommandText = "delete from wielo_kody";
                    SQLCommand.ExecuteNonQuery();
                }
                SQLCommand.Parameters.Clear();
                // zwieksza baza nawet ze sie nie uzywa
                SQLCommand.Parameters.Add("@1", DbType.String);
                SQLCommand.Parameters.Add("@2", DbType.String);
                SQLCommand.Parameters.Add("@3", DbType.Decimal);
                SQLCommand.Parameters.Add("@4", DbType.Decimal);
                SQLCommand.Parameters.Add("@5", DbType.Int32);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd połączenia się z bazą (produkty), (" + ex.Message + ")", "TELNELIX kolektor CE");
                SendErr();
                return false;
            }

            bool ErrorDB = false;
            bool IsProd = false;
            try
            {
                // OpenFile returns null after showing its own message, so the cast is harmless and
                // the null check ends the export.
                using (StreamReader sr = (StreamReader)OpenFile(Produkty, 'R', false))
                {
                    if (sr == null) return false;

                    string Line;
                    int i = 0;
                    while ((Line = sr.ReadLine()) != null )
                    {
                        // The assignment stores AppendProdukty's result, where true means an
                        // error, so the first failing line stops the load.
                        if (ErrorDB = AppendProdukty(Line)) break;
                        IsProd = true;
                        i++;
                        // Demo mode is konfig column 38 equal to 1. i counts every line handled,
                        // including skipped or duplicate ones, so the loop stops right after the
                        // 15th line.
                        if (DRKonfig.GetInt32(38) == 1 && i > 14)// DEMO
                        {
                            MessageBox.Show("Wersja DEMO pozwala na pracę tylko z 15-produktami!", "TELNELIX kolektor CE");
                            break;
                        }
                    }
                    sr.Close();
                }
            }

            catch (Exception ex)
            {
                ErrorDB = true;
                MessageBox.Show("Nie można odczytać pliku: PRODUKTY.TXT (" + ex.Message + ")", "TELNELIX kolektor CE");
                SendErr();
            }

            if (!IsProd) MessageBox.Show("Żaden produkt nie został wysłany do terminala!", "TELNELIX kolektor CE");
            Thread.Sleep(100);
            // A read or database error gives false; an empty file still gives true, after a
            // warning.
            return !ErrorDB;
        }

        /// <summary>
        /// Returns true on error, false on success or on a skipped line. Fields are code, name, an
        /// optional extra field, price 1 and price 2. For example, "123\tMilk\t2.5\t3" gives code
        /// "123" and prices 2,5 and 3, while with five fields the third one is ignored.
        /// </summary>
        private bool AppendProdukty(string Line)
        {
            bool ErrorDB = false;
            int Skip = 0;
            try
            {
                // In WFMagDos mode the raw comma-separated line is first rebuilt into
                // Sep-separated fields.
                GMConver(ref Line, true);
                string[] wyr = Line.Split(new char[] { Sep[0] });
                // The code is cut to 20 characters and the name to 40.
                string Ean = wyr[0].Trim().Length <= 20? wyr[0].Trim() : wyr[0].Trim().Substring(0, 20);
                string Name = wyr[1].Trim().Length <= 40 ? wyr[1].Trim() : wyr[1].Trim().Substring(0, 40);
                if (wyr.Length == 5) Skip = 1;
                char DS = DecSep[0];
                string[] tab1 = wyr[2 + Skip].Trim().Split(new char[] { DS });
                // The text price is split on DecSep and joined with a comma before
                // Convert.ToDecimal. For example, "2.5" with DecSep "." becomes "2,5". A line with
                // too few fields throws and is reported as an error.
                string Price1 = tab1.Length == 1 ? tab1[0].Trim() : tab1[0].Trim() + "," + tab1[1].Trim();
                decimal iPrice1 = Convert.ToDecimal(Price1);
                // A skipped product returns before ID++, so it uses up no ID.
                if (OnlyPlus && iPrice1 <= 0) return false;
                string[] tab2 = wyr[3 + Skip].Trim().Split(new char[] { DS });
                string Price2 = tab2.Length == 1 ? tab2[0].Trim() : tab2[0].Trim() + "," + tab2[1].Trim();
                decimal iPrice2 = Convert.ToDecimal(Price2);

                // ID is incremented before the insert, so a duplicate that is rejected below still
                // uses up a number.
                ID++;

                string Name1 = PolishLetter(Name);
                SQLCommand.Parameters["@1"].Value = Ean;
                SQLCommand.Parameters["@2"].Value = Name1;
                SQLCommand.Parameters["@3"].Value = iPrice1;
                SQLCommand.Parameters["@4"].Value = iPrice2;
                SQLCommand.Parameters["@5"].Value = ID;
                SQLCommand.CommandText = "insert into produkty values(@1,@2,@3,@4,@5)";
                SQLCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors whose message contains "unique index" are treated as duplicates and
                // ignored silently; any other error stops the load and sends the error marker.
                if (!ex.Message.Contains("unique index"))
                {
                    ErrorDB = true;
                    MessageBox.Show("Błąd zapisu do bazy produktów (" + ex.Message + ")", "TELNELIX kolektor CE");
                    SendErr();
                }
            }
            return ErrorDB;
        }

        // sprawdzenie czy dla terminala jest dokument
        // jezeli nie to wczytaj kody
        // jezeli jest to sprawdz co jest na termianle i zaproponój usuniecie
        // odczyt bazy
        // tworzenie pliku
        private bool ImportDB(out bool IsRec)
        {
            bool ErrorDB = false;
            IsRec = false;
            SqlCeDataReader DR;
            SqlCeDataReader DRKody;

            int del = 0;

            StreamWriter sw = (StreamWriter)OpenFile("kody.$$$", 'W', false);
            try
            {
                if (sw == null) return false;

                string IDDoc = "";
                try
                {
                    // sprawdz czy na kolektorze jest dokument, jak jest to nie wczytuj nowego
                    SQLCommand.CommandText = "select * from konfig";
                    SQLCommand.ExecuteNonQuery();
                    DR = SQLCommand.ExecuteReader();
                    if (!DR.Read())
                    {
                        MessageBox.Show("Błąd odczytu konfiguracji!", "TELNELIX kolektor CE");
                        return false;
                    }
		    
                    if (DR.GetInt32(37) == 0)
                    {
                        SQLCommand.CommandText = "select * from kody order by id";
                        del = 0;
                    }
                    else
                    {
                        SQLCommand.Parameters.Clear();
                        // When both 35 and 36 are 1, the join query set below replaces this one.
                        if (DR.GetInt32(35) == 1) // pokaz cały dokument
                        {
                            SQLCommand.CommandText = "select * from poz_dok order by idx";
                            del = 2;
                        }
                        if (DR.GetInt32(35) == 0 && DR.GetInt32(36) == 0)
                        {
                            SQLCommand.Parameters.AddWithValue("@IDDoc", DR.GetInt32(37));
                            SQLCommand.CommandText = "select * from poz_dok where id = @IDDoc order by idx";
                            del = 1;
                        }
                        if (DR.GetInt32(36) == 1)
                        {
                            SQLCommand.CommandText = "select * from poz_dok,dokumenty where poz_dok.id = dokumenty.id order by poz_dok.idx";
                            del = 2;
                        }
                    }

                    SQLCommand.ExecuteNonQuery();
                    DRKody = SQLCommand.ExecuteReader();

                    string Ean1, Ilosc, Cena, Symbol;
                    Ean1 = Ilosc = Cena = Symbol = "";
                    while (DRKody.Read())
                    {
                        if (DR.GetInt32(37) == 0)
                        {
                            Ean1 = DRKody[0].ToString();
                            // Prefix rule: if the code starts with the text in column 39, it is
                            // cut to the length in column 41 and the text in column 46 is
                            // appended. For example, with prefix "29", length 7 and suffix "000",
                            // "2912345678" becomes "2912345000".
                            if (DR[39].ToString().Trim() != "" && Ean1.Length >= DR[39].ToString().Trim().Length && DR[39].ToString().Trim() == Ean1.Substring(0, DR[39].ToString().Trim().Length))
                            {
                                if (Ean1.Trim().Length > DR.GetInt32(41)) Ean1 = Ean1.Trim().Substring(0, DR.GetInt32(41));
                                Ean1 = Ean1 + DR[46].ToString().Trim();
                            }
                            Ilosc = DRKody[1].ToString();
                            // In kody mode the price is read only when column 34 is 1; in document
                            // mode it is always read, but WriteToTxt writes it only under the same
                            // condition.
                            if (DR.GetInt32(34) == 1) Cena = Convert.ToString(DRKody.GetDecimal(2));
                        }
                        else
                        {
                            // IDDoc ends up holding the id of the last row read, which the
                            // single-document delete below compares with "1".
                            IDDoc = Convert.ToString(DRKody.GetInt32(0));
                            Ean1 = DRKody.GetString(1);
                            // This branch requires the trimmed code to be longer than the column
                            // 41 length, while the kody branch only requires it to be at least as
                            // long as the prefix.
                            if (DR[39].ToString().Trim() != "" && Ean1.Trim().Length > DR.GetInt32(41) && DR[39].ToString().Trim() == Ean1.Substring(0, DR[39].ToString().Trim().Length))
                            {
                                if (Ean1.Trim().Length > DR.GetInt32(41)) Ean1 = Ean1.Trim().Substring(0, DR.GetInt32(41));
                                Ean1 = Ean1 + DR[46].ToString().Trim();
                            }
                            Ilosc = Convert.ToString(DRKody.GetDecimal(2));
                            Cena = Convert.ToString(DRKody.GetDecimal(3));
                            if (DR.GetInt32(36) == 1) Symbol = DRKody.GetString(7);
                        }

                        // WriteToTxt returns true on error; the first failure stops the loop.
                        if (ErrorDB = WriteToTxt(IDDoc, Ean1, Ilosc, Cena, Symbol, sw, DR)) break;
                        IsRec = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd zapisu do bazy (kody), (" + ex.Message + ")", "TELNELIX kolektor CE");
                    SendErr();
                    return false;
                }

                sw.Close();
                Thread.Sleep(200);
                // When nothing was written, the temporary file is removed and IsRec stays false,
                // so Import keeps the previous Kody file.
                if (!IsRec)
                {
                    if (!DeleteFile("kody.$$$")) return false;
                    return true;
                }

                // The deletes act on the local copy, which Import then pushes to the device;
                // answering No keeps the device data and still reports success.
                switch (del)
                {
                    case 0:
                        if (DialogResult.No == MessageBox.Show("Baza kodów wczytana. Czy skasować bazę kodów w terminalu?", "TELNELIX kolektor CE", MessageBoxButtons.YesNo))
                            return true;
                        SQLCommand.CommandText = "delete from kody";
                        SQLCommand.ExecuteNonQuery();
                        break;
                    case 1:
                        if (DialogResult.No == MessageBox.Show("Dokument wczytany. Czy skasować dokument w terminalu?", "TELNELIX kolektor CE", MessageBoxButtons.YesNo))
                            return true;
                        SQLCommand.Parameters.Clear();
                        SQLCommand.Parameters.AddWithValue("@IDDoc", DR.GetInt32(37));
                        SQLCommand.CommandText = "delete from poz_dok where id = @IDDoc";
                        SQLCommand.ExecuteNonQuery();
                        // Document 1 is never deleted; it is reset to the name "dokument1" with
                        // zero positions.
                        if (IDDoc.Trim() != "1")
                            SQLCommand.CommandText = "delete from dokumenty where id = @IDDoc";
                        else SQLCommand.CommandText = "update dokumenty set symbol = 'dokument1', ile_poz = 0 where id = 1";
                        SQLCommand.ExecuteNonQuery();
                        break;
                    case 2:
                        if (DialogResult.No == MessageBox.Show("Dokumenty wczytane. Czy skasować dokumenty w terminalu?", "TELNELIX kolektor CE", MessageBoxButtons.YesNo))
                            return true;
                        SQLCommand.Parameters.Clear();
                        SQLCommand.CommandText = "delete from poz_dok";
                        SQLCommand.ExecuteNonQuery();
                        SQLCommand.CommandText = "delete from dokumenty";
                        SQLCommand.ExecuteNonQuery();
                        break;
                }
            }

            finally
            { if (sw != null) sw.Dispose(); }

            return ErrorDB? false : true;
        }

        /// <summary>
        /// Returns true on error. Quantity and price arrive in comma decimal form and the comma is
        /// replaced by DecSep, so "2,500" with DecSep "." gives "2.500". In kody mode a line is
        /// code Sep quantity, with Sep price only when column 34 is 1.
        /// </summary>
        private bool WriteToTxt(string IDDoc, string Ean, string Ilosc, string Cena, string Symbol, StreamWriter sw, SqlCeDataReader DRK)
        {
            string Line;
            string Ilo = "";
            try
            {
                string[] tab1 = Ilosc.Split(new char[] { ',' });
                if (tab1.Length == 1) Ilo = tab1[0].Trim(); else Ilo = tab1[0].Trim() + DecSep + tab1[1].Trim();
                string[] tab2 = Cena.Split(new char[] { ',' });
                string Cen = tab2.Length == 1 ? tab2[0].Trim() : tab2[0].Trim() + DecSep + tab2[1].Trim();

                Line = "";
                if (DRK.GetInt32(37) == 0)
                {
                    Line = Ean + Sep + Ilo;
                    if (DRK.GetInt32(34) == 1) Line = Line + Sep + Cen;
                    Line = Line + "\r\n";
                }
                else
                {
                    // In document mode the prefix is the document id (column 35) or the symbol
                    // (column 36); column 36 replaces rather than appends, so only one prefix
                    // appears.
                    if (DRK.GetInt32(35) == 1) Line = IDDoc + Sep;
                    if (DRK.GetInt32(36) == 1) Line = Symbol + Sep;
                    Line = Line + Ean + Sep + Ilo;
                    if (DRK.GetInt32(34) == 1) Line = Line + Sep + Cen;
                    Line = Line + "\r\n";

                }
                GMConver(ref Line, false);
                sw.Write(Line);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd zapisu do pliku KODY.TXT (" + ex.Message + ")", "TELNELIX kolektor CE");
                SendErr();
                return true;
            }

            return false;
        }

        // kasowanie bazy z kodami
        private void DelDB()
        {
            try
            {
                SQLCommand.CommandText = "delete from kody";
                SQLCommand.ExecuteNonQuery();
            }

            catch (Exception ex)
            {
                MessageBox.Show("Błąd kasowania bazy kody (" + ex.Message + ")", "TELNELIX kolektor CE");
            }
        }

        // wysyła semafor błędu do kolektora
        private bool SendErr()
        {
            RAPI R = new RAPI();
            StreamWriter sw = (StreamWriter)OpenFile("terminal.err", 'W', false);
            if (sw == null) return false;
            sw.Close();
            Thread.Sleep(100);
            R.CopyFileToDevice("terminal.err", Path + "terminal.err", true);
            Thread.Sleep(100);
            if (!DeleteFile("terminal.err")) return false;
            return true;
        }

        // otwarcie bazy
        private bool OpenDB()
        {
            try
            {
                SQLConnection = new SqlCeConnection("Data source = terminal.sdf");
                SQLCommand = new SqlCeCommand();
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.Connection = SQLConnection;
                SQLConnection.Open();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd otwarcia bazy (" + ex.Message + ")", "TELNELIX kolektor CE");
                SendErr();
                return false;
            }
        }

        /// <summary>
        /// First compacts the local database into new.sdf, puts it in place of terminal.sdf and
        /// repairs it, dropping corrupted rows. Compaction errors are only shown, and the upload
        /// still goes ahead.
        /// </summary>
        private bool CopyToDevice(RAPI R)
        {
            string path1 = "terminal.sdf";
            string path2 = "new.sdf";
            SqlCeEngine e1;
            // najpier kompaktuje plik bazy aby zmniejszyc ci a dopiero kopiuje
            e1 = null;
            try// nie kompaktuj jak nie istnieje baza, konstruktor sie wtedy sypie
            {
                if (File.Exists(path1))
                {
                    e1 = new SqlCeEngine("Data Source=" + path1);
                    e1.Compact("Data Source=" + path2);
                    if (!DeleteFile(path1)) return false;
                    if (!MoveFile(path2, path1)) return false;
                    e1.Repair("Data Source=" + path1, RepairOption.DeleteCorruptedRows);
                }
            }
            catch (SqlCeException sqlexception)
            {
                foreach (SqlCeError sqlerror in sqlexception.Errors)
                {
                    MessageBox.Show(sqlerror.Message, "TELNELIX kolektor CE");
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "TELNELIX kolektor CE");
            }
            finally
            {
                if (e1 != null) e1.Dispose();
            }
            
            try
            {
                // The upload goes to terminal.$$$ first. Only after it succeeds is the device's
                // current terminal.sdf renamed to terminal.bak, replacing any older backup, and
                // the new file renamed into place, so the previous database survives a failed
                // copy.
                R.CopyFileToDevice("terminal.sdf", Path + "terminal.$$$", true);
                Thread.Sleep(200);
                if (!DeleteFile("terminal.sdf")) return false;
                if (R.DeviceFileExists(Path + path1))
                {
                    if (R.DeviceFileExists(Path + "terminal.bak")) R.DeleteDeviceFile(Path + "terminal.bak");
                    R.MoveDeviceFile(Path + path1, Path + "terminal.bak");
                }
                Thread.Sleep(200);
                R.MoveDeviceFile(Path + "terminal.$$$", Path + path1);
                Thread.Sleep(200);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd kopiowania bazy: " + path1.ToUpper() + ", powtórz transmisje (" + ex.Message.Trim() + ")", "TELNELIX kolektor CE");
                SendErr();
            }
            return false;
        }

        /* produkty nowe - ustawiaj na ujemne uid w bazie terminala (baza jest podmieniana  w terminalu przy każdej transmmisji, 
        więc stare produkty sa czyszczone, atrybut aktualny służy do innych zastosowań); 
        tworzy plik text z nowymi produktami, nie dodaje sie do bazy terminala
        */
        private void NewArticleDB()
        {
            if (!ReadConfig()) return;
            if (DRKonfig.GetInt32(47) == 0) return; // nie wczytuj tworz nowych
            StreamWriter swr;
            bool IsWriter = false;
            using (swr = (StreamWriter)OpenFile("nowe.$$$", 'W', false))
            {
                if (swr == null) return;
                try
                {
                    SQLCommand.CommandText = "select * from produkty where id < 0";
                    SQLCommand.ExecuteNonQuery();
                    SqlCeDataReader DR = SQLCommand.ExecuteReader();
                    string Ean = "";
                    string Name = "";
                    string Cena = "";
                    while (DR.Read())
                    {
                        Ean = DR.GetString(0);
                        Name = DR.GetString(1);
                        // Column 3 is the fourth value of an insert in AppendProdukty, the second
                        // price.
                        Cena = Convert.ToString(DR.GetDecimal(3));

                        if (DRKonfig[39].ToString().Trim() != "" && Ean.Trim().Length > DRKonfig.GetInt32(41) && DRKonfig[39].ToString().Trim() == Ean.Substring(0, DRKonfig[39].ToString().Trim().Length))
                        {
                            if (Ean.Trim().Length > DRKonfig.GetInt32(41)) Ean = Ean.Trim().Substring(0, DRKonfig.GetInt32(41));
                            Ean = Ean + DRKonfig[46].ToString().Trim();
                        }

                        string[] tab2 = Cena.Split(new char[] { ',' });
                        // Same comma-to-DecSep conversion as in WriteToTxt, but without trimming
                        // the parts.
                        if (tab2.Length == 1) Cena = tab2[0]; else Cena = tab2[0] + DecSep + tab2[1];
                        string Line = Ean + Sep + Name + Sep + Cena + "\r\n";
                        swr.Write(Line);
                        IsWriter = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd zapisu do bazy (nowe), (" + ex.Message + ")", "TELNELIX kolektor CE");
                    SendErr();
                    return;
                }
                swr.Close();
                Thread.Sleep(200);
            }

            // With no new products the temporary file is removed and the database is left
            // untouched.
            if (!IsWriter)
            {
                if (!DeleteFile("nowe.$$$")) return;
                return;
            }
            if (File.Exists("nowe.txt"))
            {
                // Declining the overwrite returns, leaving nowe.$$$ on disk and the negative-id
                // rows in the database.
                if (MessageBox.Show("Istnieje plik z nowymi produktami (nowe.txt), czy nadpisać go?", "TELNELIX kolektor CE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    if (!DeleteFile("nowe.txt")) return;
                    if (File.Exists("nowe.txt"))
                    {
                        MessageBox.Show("Błąd kasowania pliku: NOWE.TXT!", "TELNELIX kolektor CE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }
                else
                    return;
            }
            if (!MoveFile("nowe.$$$", "nowe.txt")) return;
            if (!File.Exists("nowe.txt"))
                MessageBox.Show("Błąd zmiany nazwy pliku (NOWE.$$$->NOWE.TXT)!", "TELNELIX kolektor CE", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else
            {
                if (MessageBox.Show("Czy skasować w terminalu nowe produkty?", "TELNELIX kolektor CE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    return;
                try
                {
                    // Deleting only in the local copy; Import pushes that copy back to the device
                    // afterwards.
                    SQLCommand.CommandText = "delete from produkty where id < 0";
                    SQLCommand.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Błąd kasowania nowych produktów, (" + ex.Message + ")", "TELNELIX kolektor CE");
                    SendErr();
                }
            }
        }

        ////////////////////////
        //Wielokody 
        ///////////////////////////
        private void ExportExtraEanDB()
        {
            if (!File.Exists("wielokod.txt")) return;

            // This statement is outside the try, so a database error here goes up to Export.
            if (DRKonfig.GetInt32(3) == 0)
            {
                SQLCommand.CommandText = "delete from wielo_kody";
                SQLCommand.ExecuteNonQuery();
            }

            SQLCommand.Parameters.Clear();
            SQLCommand.Parameters.Add("@1", DbType.String);
            SQLCommand.Parameters.Add("@2", DbType.String);
            bool IsProd = false;
            try
            {
                using (StreamReader sr = (StreamReader)OpenFile("wielokod.txt", 'R', false))
                {
                    if (sr == null) return;

                    string Line;
                    int i = 0;
                    while ((Line = sr.ReadLine()) != null)
                    {
                        IsProd = true;
                        i++;
                        // i is counted before the insert, so the loop stops when line 21 is read,
                        // after 20 lines were handled.
                        if (DRKonfig.GetInt32(38) == 1 && i > 20)// DEMO
                        {
                            MessageBox.Show("Wersja DEMO pozwala na pracę tylko z 20-wielokodami!", "TELNELIX kolektor CE");
                            break;
                        }
                        string[] wyr = Line.Split(new char[] { Sep[0] });
                        // Lines with fewer than two fields are skipped, but they still count
                        // toward IsProd and the demo limit.
                        if (wyr.Length < 2) continue;
                        try
                        {
                            SQLCommand.Parameters[0].Value = wyr[0];
                            SQLCommand.Parameters[1].Value = wyr[1];
                            SQLCommand.CommandText = "insert into wielo_kody (ean,ean_dod) values(@1,@2)";
                            SQLCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Duplicate pairs are skipped; any other insert error stops the file
                            // and sends the error marker.
                            if (ex.Message.ToLower().Contains("unique"))
                            {
                                continue;
                            }
                            MessageBox.Show("Błąd zapisu do bazy wielo_kody (" + ex.Message + ")", "TELNELIX kolektor CE");
                            SendErr();
                            break;
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie można odczytać pliku: " + "WIELOKOD.TXT" + " (" + ex.Message + ")", "TELNELIX kolektor CE");
                SendErr();
            }

            if (!IsProd) MessageBox.Show("Żaden wielokod nie został wysłany do terminala!", "TELNELIX kolektor CE");
            Thread.Sleep(100);
        }

        /// <summary>
        /// The reader stays open in DRKonfig on the first konfig row, and callers read its columns
        /// by index. An empty konfig table gives false.
        /// </summary>
        private bool ReadConfig()
        {
            SQLCommand.CommandText = "select * from konfig";
            SQLCommand.ExecuteNonQuery();
            DRKonfig = SQLCommand.ExecuteReader();
            if (!DRKonfig.Read())
            {
                MessageBox.Show("Błąd odczytu konfiguracji!", "TELNELIX kolektor CE");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless WFMagDos is set. On export it takes comma fields 0, 2 and 4, turns
        /// '|' into spaces, trims them and builds four Sep fields with "0" as the first price. For
        /// example, with a tab separator "A|,x,B,y,2.5" becomes "A\tB\t0\t2.5".
        /// </summary>
        private void GMConver(ref string Line, bool Export)
        {
            if (WFMagDos)
            {
                string[] wyr1;
                string IDD = "", EAN = "", Cena = "";
                if (Export)
                {
                    wyr1 = Line.Split(new char[] { ',' });
                    IDD = wyr1[0].Replace('|', ' ').Trim();
                    EAN = wyr1[2].Replace('|', ' ').Trim();
                    Cena = wyr1[4].Replace('|', ' ').Trim();
                    Line = IDD + Sep + EAN + Sep + "0" + Sep + Cena;
                }
                else
                {
                    // Drops the "\r\n" that WriteToTxt appends. Only the first two fields are
                    // kept, and they are rebuilt as "d,<first>,<second>,y" with CRLF. For example,
                    // "A\tB\t2.5\r\n" becomes "A\tB\t2.5" and then "d,A,B,y\r\n".
                    Line = Line.Remove(Line.Length - 2);
                    wyr1 = Line.Split(new char[] { Sep[0] });
                    IDD = wyr1[0]; EAN = wyr1[1];
                    Line = "d," + IDD + "," + EAN + ",y\r\n";
                }
            }
        }

        /////////////////////////
        //Test
        ////////////////////
        private void Test1()
        {
            int ii = 20000;
            int aa = 0;
            int ii1 = 100;
            SQLCommand.Parameters.Clear();
            SQLCommand.Parameters.Add("@1", DbType.String);
            SQLCommand.Parameters.Add("@2", DbType.Decimal);
            SQLCommand.Parameters.Add("@3", DbType.Decimal);
            SQLCommand.Parameters.Add("@4", DbType.Int32);
            while (aa++ < 3000)
            {
                ii++; ii1++;
                SQLCommand.Parameters["@1"].Value = Convert.ToString(ii);
                SQLCommand.Parameters["@2"].Value = 1.123;
                SQLCommand.Parameters["@3"].Value = 10.12;
                SQLCommand.Parameters["@4"].Value = ii1;
                SQLCommand.CommandText = "insert into kody values(@1,@2,@3,@4)";
                SQLCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces each Polish letter with diacritics, lower and upper case, by its plain Latin
        /// letter and keeps every other character; "Łódź" becomes "Lodz".
        /// </summary>
        private string PolishLetter(string Str)
        {

            string Str1 = Str.Replace('ą', 'a');
            Str1 = Str1.Replace('ć', 'c');
            Str1 = Str1.Replace('ę', 'e');
            Str1 = Str1.Replace('ł', 'l');
            Str1 = Str1.Replace('ń', 'n');
            Str1 = Str1.Replace('ó', 'o');
            Str1 = Str1.Replace('ś', 's');
            Str1 = Str1.Replace('ż', 'z');
            Str1 = Str1.Replace('ź', 'z');

            Str1 = Str1.Replace('Ą', 'A');
            Str1 = Str1.Replace('Ć', 'C');
            Str1 = Str1.Replace('Ę', 'E');
            Str1 = Str1.Replace('Ł', 'L');
            Str1 = Str1.Replace('Ń', 'N');
            Str1 = Str1.Replace('Ó', 'O');
            Str1 = Str1.Replace('Ś', 'S');
            Str1 = Str1.Replace('Ż', 'Z');
            Str1 = Str1.Replace('Ź', 'Z');

            return Str1;
        }

	/// <summary>
	/// Adds an allow rule granting full control over the file to the well-known world group. The
	/// SID is translated to its local account name before the rule is built.
	/// </summary>
	private void AdminAccess(string Path)
  	{
    	    System.Security.Principal.SecurityIdentifier securityIdentifier = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
    	    System.Security.Principal.NTAccount ntAccount = securityIdentifier.Translate(typeof(System.Security.Principal.NTAccount)) as System.Security.Principal.NTAccount;
    	    System.Security.AccessControl.FileSecurity fileSec = System.IO.File.GetAccessControl(Path);
    	    fileSec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(ntAccount, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
   	    System.IO.File.SetAccessControl(Path, fileSec);
  	}
	
        /// <summary>
        /// Both modes use the Windows-1250 code page. Any Mode other than 'R' opens for writing,
        /// and Append false overwrites an existing file. On failure it shows MsgErr and returns
        /// null, and callers cast the object to the stream type they need.
        /// </summary>
        private object OpenFile(string Path, char Mode, bool Append)
        {
            if (Mode == 'R')
            {
                StreamReader sr;
                try
                {
                    sr = new StreamReader(Path, Encoding.GetEncoding("Windows-1250"));

                }
                catch
                {
                    MsgErr("Błąd otwarcia pliku: " + Path);
                    return null;
                }
                return sr;
            }
            else
            {
                StreamWriter swr;
                try
                {
                    swr = new StreamWriter(Path, Append, Encoding.GetEncoding("Windows-1250"));
                }
                catch
                {
                    MsgErr("Błąd otwarcia pliku: " + Path);
                    return null;
                }
                return swr;
            }
        }

        /// <summary>
        /// A file that does not exist counts as deleted, so callers can call this without checking
        /// first.
        /// </summary>
        private bool DeleteFile(string Path)
        {
            if (!File.Exists(Path)) return true;
            try
            {
                File.Delete(Path);
            }
            catch
            {
                MsgErr("Błąd kasownia pliku: " + Path);
                return false;
            }

            return true;
        }
        /// <summary>
        /// The destination is deleted first, since File.Move fails when the destination exists. A
        /// missing source throws and is reported as a rename error.
        /// </summary>
        private bool MoveFile(string Path1, string Path2)
        {
            try
            {
                if (!DeleteFile(Path2)) return false;
                File.Move(Path1, Path2);
            }
            catch
            {
                MsgErr("Błąd zmiany nazwy pliku na: " + Path2);
                return false;
            }

            return true;
        }

        private bool CopyFile(string Path1, string Path2)
        {
            try
            {
                // The third argument lets the copy overwrite an existing destination.
                File.Copy(Path1, Path2, true);
            }
            catch
            {
                MsgErr("Błąd kopiowania pliku do: " + Path2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for version 6.0, 6.1 or 6.2; 6.3 and any other major version give false.
        /// </summary>
        private bool IfVistaWin7()
        {
            int Major;
            Major = Environment.OSVersion.Version.Major;
            if (Major == 6)
            {
                int Minor;
                Minor = Environment.OSVersion.Version.Minor;
                if (Minor < 3) return true;
            }
            return false;
        }

        /// <summary>
        /// On the versions IfVistaWin7 accepts, the message adds the program folder and a hint
        /// about administrator rights. In test mode a Yes answer opens Explorer on the program
        /// folder; on other versions a plain error box is shown.
        /// </summary>
        private void MsgErr(string Msg)
        {
            string[] wyr = Application.ExecutablePath.Split(new char[] { '\\', '/' });
            string name = wyr[wyr.Length - 1];

            if (IfVistaWin7())
            {
                if (Test)
                {
                    if (MessageBox.Show(Msg
                        + "\n\nŚcieżka do sterownika: " + Application.StartupPath + "\n\n"
                        + "Aby przetestować połączenie należy sterownikowi: " + name.ToUpper() + " nadać uprawnienia administratora.\n"
                        + "Należy kliknąć na nim prawym klawiszem myszy i w zakładce Zgodność w Poziomie uprawnień zaznaczyć opcję: Uruchom ten program jako administrator.\n"
                         + "Czy chcesz to zrobić ?", Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
                    string path = Application.StartupPath;
                    string wind_path = System.Environment.GetEnvironmentVariable("WINDIR");
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    // Explorer is started with the startup folder as its argument, so the user
                    // lands on the folder holding the executable.
                    proc.StartInfo.FileName = wind_path + "\\explorer.exe";
                    proc.StartInfo.Arguments = path;
                    proc.Start();
                }
                else
                {
                    MessageBox.Show(Msg
                        + "\n\nŚcieżka do sterownika: " + Application.StartupPath + "\n\n"
                        + "Sprawdź czy program magazynowy (GM) jest uruchamiany z prawami administratora (kliknij na ikonie GM - zakładka Zgodność).", Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                MessageBox.Show(Msg, Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

    }
}
