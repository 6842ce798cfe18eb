/*
 * Runs the ciph8000 driver in-process through Work against a terminal folder whose database comes
 * from terminal.sql. The tests check the message boxes the driver shows, the rows left in the
 * terminal's tables and the text files in the working folder. Each test first puts a start marker
 * on the device: produkty.start for /e, which loads text files into the tables, or kody.start for
 * /i, which writes codes and documents out to text files. A finished run swaps the marker for its
 * .end twin, and boxes are answered Yes unless Work.Answer is changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class DriverTests
    {
        /// <summary>
        /// Start of the message expected when /i runs without kody.start on the device.
        /// </summary>
        const string NoAnswer = "Program na kolektorze nie odpowiada";

        [Fact]
        public void NoArguments_ShowsAboutBoxOnly()
        {
            using (Work w = new Work())
            {
                // The marker must survive: with no arguments the driver shows only its about box
                // and leaves the terminal alone.
                w.Marker("produkty.start");
                Assert.Equal(new[] { "Program do komunikacji dla kolektorów WINDOWS CE\n\nCopyright (c) Telnelix Soft sp. z o.o." }, w.Run("ciph8000"));
                Assert.True(File.Exists(w.Device("produkty.start")));
            }
        }

        [Fact]
        public void Export_SendsProductsAndUploadsDatabase()
        {
            using (Work w = new Work())
            {
                w.Marker("produkty.start");
                // OLD must be gone afterwards, since without dopisz set the export replaces the
                // table.
                w.Sql("insert into produkty values ('OLD', 'Stary', 1, 1, 9)");
                // Diacritics are dropped from names, so Mąka żytnia becomes Maka zytnia. The extra
                // kg field of the second line is skipped, so 3.20 and 3.50 still land in the price
                // columns. The repeated 5901234567891 on the third line is ignored and the first
                // one is kept. The last column numbers the rows sent: 1 and 2.
                w.Write("produkty.txt", "5901234567890\tMąka żytnia\t12.50\t13.00\r\n5901234567891\tCukier\tkg\t3.20\t3.50\r\n5901234567891\tCukier 2\t1\t1\r\n");
                // The duplicate pair collapses into one wielo_kody row.
                w.Write("wielokod.txt", "5901234567890\t2001234567890\r\n5901234567890\t2001234567890\r\n");
                Assert.Empty(w.Run("ciph8000", "/e"));
                Assert.Equal(new[] { "5901234567890|Maka zytnia|12.5|13|1", "5901234567891|Cukier|3.2|3.5|2" }, w.Rows("select * from produkty"));
                Assert.Equal(new[] { "5901234567890|2001234567890" }, w.Rows("select * from wielo_kody"));
                Assert.False(File.Exists(w.Device("produkty.start")));
                Assert.True(File.Exists(w.Device("produkty.end")));
                // terminal.bak is left on the device, and no terminal.sdf stays in the working
                // folder after the upload.
                Assert.True(File.Exists(w.Device("terminal.bak")));
                Assert.False(File.Exists(w.Path("terminal.sdf")));
            }
        }

        [Fact]
        public void Export_AppendsAndSkipsNonPositivePrices()
        {
            using (Work w = new Work())
            {
                w.Marker("produkty.start");
                // dopisz = 1 keeps the OLD row, and tylko_dodatnie = 1 drops the line whose first
                // price is 0.
                w.Sql("insert into produkty values ('OLD', 'Stary', 1, 1, 9); update konfig set dopisz = 1, tylko_dodatnie = 1");
                w.Write("produkty.txt", "111\tZero\t0\t1\r\n222\tPlus\t2\t1\r\n");
                Assert.Empty(w.Run("ciph8000", "/e"));
                // 222 is numbered 1 because the skipped line is not counted, while OLD keeps its
                // 9.
                Assert.Equal(new[] { "OLD|Stary|1|1|9", "222|Plus|2|1|1" }, w.Rows("select * from produkty"));
            }
        }

        [Fact]
        public void Export_Demo_Takes15ProductsAnd20Multicodes()
        {
            using (Work w = new Work())
            {
                w.Marker("produkty.start");
                string txt = "", multi = "";
                // 16 products and 21 multicodes, one over each demo limit: the driver keeps 15 and
                // 20 and warns once for each.
                for (int i = 1; i <= 16; i++) txt += i + "\tTowar\t1\t1\r\n";
                for (int i = 1; i <= 21; i++) multi += "1\t" + i + "\r\n";
                w.Write("produkty.txt", txt);
                w.Write("wielokod.txt", multi);
                Assert.Equal(new[] { "Wersja DEMO pozwala na pracę tylko z 15-produktami!", "Wersja DEMO pozwala na pracę tylko z 20-wielokodami!" }, w.Run("ciph8000", "/e"));
                Assert.Equal(15, w.Rows("select * from produkty").Count);
                Assert.Equal(20, w.Rows("select * from wielo_kody").Count);
            }
        }

        [Fact]
        public void Export_EmptyFile_SaysNoProductWasSent()
        {
            using (Work w = new Work())
            {
                w.Marker("produkty.start");
                // An empty product file leads to a single warning box.
                w.Write("produkty.txt", "");
                Assert.Equal(new[] { "Żaden produkt nie został wysłany do terminala!" }, w.Run("ciph8000", "/e"));
            }
        }

        [Fact]
        public void Import_CodeList_WritesKodyTxtAndDeletesOnYes()
        {
            using (Work w = new Work())
            {
                w.Marker("kody.start");
                // With cena_w_kodach = 1, a code starting with prefiks 29 is cut to its first
                // dl_kodu = 7 characters and given sufiks 0. So 2912345678901 gives 2912345 plus
                // 0, that is 29123450. The other two codes lack the prefix and are written
                // unchanged.
                w.Sql("insert into kody values ('2912345678901', 3.25, 4.5, 1); insert into kody values ('5901234567890', 2, 1.2, 2);"
                    + "insert into kody values ('2', 1, 1, 3); update konfig set cena_w_kodach = 1, prefiks = '29', dl_kodu = 7, sufiks = '0'");
                // The default Yes answer to this question empties kody on the terminal.
                Assert.Equal(new[] { "Baza kodów wczytana. Czy skasować bazę kodów w terminalu?" }, w.Run("ciph8000", "/i"));
                Assert.Equal("29123450\t3.25\t4.5\r\n5901234567890\t2\t1.2\r\n2\t1\t1\r\n", w.Read("kody.txt"));
                Assert.Empty(w.Rows("select * from kody"));
                Assert.False(File.Exists(w.Device("kody.start")));
                Assert.True(File.Exists(w.Device("kody.end")));
            }
        }

        [Fact]
        public void Import_NoRows_KeepsKodyTxt()
        {
            using (Work w = new Work())
            {
                w.Marker("kody.start");
                // Without rows there is no question, and the old kody.txt is not overwritten.
                w.Write("kody.txt", "stary\t1\r\n");
                Assert.Empty(w.Run("ciph8000", "/i"));
                Assert.Equal("stary\t1\r\n", w.Read("kody.txt"));
            }
        }

        /// <summary>
        /// All and WithSymbol set wszystkie_dok and symbol_dok. With both at 0, only document
        /// id_dok = 1 is read as ean and quantity; afterwards it is kept but reset to symbol
        /// dokument1 with no positions, and document 2 keeps its position. With All, each line
        /// starts with the document id; with WithSymbol, with its symbol. In both of those cases
        /// every document and position is deleted.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "111\t2\r\n", "1|dokument1|0;2|FV/2|1", "Dokument wczytany. Czy skasować dokument w terminalu?")]
        [InlineData(1, 0, "1\t111\t2\r\n2\t222\t1.5\r\n", "", "Dokumenty wczytane. Czy skasować dokumenty w terminalu?")]
        [InlineData(0, 1, "FV/1\t111\t2\r\nFV/2\t222\t1.5\r\n", "", "Dokumenty wczytane. Czy skasować dokumenty w terminalu?")]
        public void Import_Documents(int All, int WithSymbol, string Kody, string Left, string Question)
        {
            using (Work w = new Work())
            {
                w.Marker("kody.start");
                // The update applies to the document with id 1 that terminal.sql creates, giving
                // it symbol FV/1 and one position; document 2 is added with FV/2.
                w.Sql("update dokumenty set symbol = 'FV/1', ile_poz = 1; insert into dokumenty values (2, null, 'FV/2', 1);"
                    + "insert into poz_dok values (1, '111', 2, 1, 1); insert into poz_dok values (2, '222', 1.5, 3, 2);"
                    + "update konfig set id_dok = 1, wszystkie_dok = " + All + ", symbol_dok = " + WithSymbol);
                Assert.Equal(new[] { Question }, w.Run("ciph8000", "/i"));
                Assert.Equal(Kody, w.Read("kody.txt"));
                Assert.Equal(Left, string.Join(";", w.Rows("select id, symbol, ile_poz from dokumenty order by id")));
                Assert.Equal(Left == "" ? 0 : 1, w.Rows("select * from poz_dok").Count);
            }
        }

        [Fact]
        public void Import_NewProducts_OverwriteNoweTxtOnlyOnYes()
        {
            using (Work w = new Work())
            {
                // 777 has -1 in the last column, marking it as new. On Yes it goes to nowe.txt as
                // ean, name and second price (2.5) and leaves produkty, while 888 stays.
                w.Sql("insert into produkty values ('777', 'Nowy', 1.5, 2.5, -1); insert into produkty values ('888', 'Stary', 1, 1, 5);"
                    + "update konfig set nowe_produkty = 1");
                w.Write("nowe.txt", "stare\r\n");
                w.Marker("kody.start");
                // Answering No keeps the existing nowe.txt word for word.
                w.Answer = Text => DialogResult.No;
                Assert.Equal(new[] { "Istnieje plik z nowymi produktami (nowe.txt), czy nadpisać go?" }, w.Run("ciph8000", "/i"));
                Assert.Equal("stare\r\n", w.Read("nowe.txt"));

                w.Marker("kody.start");
                w.Answer = Text => DialogResult.Yes;
                Assert.Equal(2, w.Run("ciph8000", "/i").Count);
                Assert.Equal("777\tNowy\t2.5\r\n", w.Read("nowe.txt"));
                Assert.Equal(new[] { "888" }, w.Rows("select ean from produkty"));
            }
        }

        [Fact]
        public void Separators_FromSecondAndThirdArgument()
        {
            using (Work w = new Work())
            {
                w.Sql("insert into kody values ('590', 2.5, 1.25, 1); update konfig set cena_w_kodach = 1");
                w.Marker("kody.start");
                w.Answer = Text => DialogResult.No;
                // The second and third arguments, after their slash, set the field separator and
                // the decimal separator, giving 590;2,5;1,25.
                Assert.Single(w.Run("ciph8000", "/i", "/;", "/,"));
                Assert.Equal("590;2,5;1,25\r\n", w.Read("kody.txt"));

                w.Marker("kody.start");
                // /test leaves the defaults, tab and a dot, even though the thread culture pl-PL
                // uses a comma.
                Assert.Single(w.Run("ciph8000", "/i", "/test"));
                Assert.Equal("590\t2.5\t1.25\r\n", w.Read("kody.txt"));

                w.Marker("kody.start");
                // /;; is rejected before the terminal is touched, so kody.start is still there.
                Assert.StartsWith("Błędny 2-parametr.", Assert.Single(w.Run("ciph8000", "/i", "/;;")));
                Assert.True(File.Exists(w.Device("kody.start")));
            }
        }

        [Fact]
        public void Dcoll_ExportTakesMgsAAndImportLeavesMgrA()
        {
            using (Work w = new Work())
            {
                // With DCOLL/mgs_a.txt present and no produkty.txt, the export reads this file.
                w.Write("DCOLL/mgs_a.txt", "111\tTowar\t1\t2\r\n");
                w.Marker("produkty.start");
                Assert.Empty(w.Run("ciph8000", "/e"));
                Assert.Equal(new[] { "111|Towar|1|2|1" }, w.Rows("select * from produkty"));

                w.Sql("insert into kody values ('111', 4, 2, 1)");
                w.Marker("kody.start");
                w.Run("ciph8000", "/i");
                // The import writes the code and its first number to DCOLL/mgr_a.txt instead of
                // kody.txt.
                Assert.Equal("111\t4\r\n", w.Read("DCOLL/mgr_a.txt"));
                Assert.False(File.Exists(w.Path("kody.txt")));
            }
        }

        // DCOLL\mgs_a.txt stays, so a transfer can be run again from it.
        [Fact]
        public void Dcoll_ExportKeepsMgsAForTheNextTransfer()
        {
            using (Work w = new Work())
            {
                w.Write("DCOLL/mgs_a.txt", "111\tTowar\t1\t2\r\n");
                w.Marker("produkty.start");
                w.Run("ciph8000", "/e");
                w.Marker("produkty.start");
                // A second export from the same file still succeeds, and the file stays unchanged.
                Assert.Empty(w.Run("ciph8000", "/e"));
                Assert.Equal("111\tTowar\t1\t2\r\n", w.Read("DCOLL/mgs_a.txt"));
            }
        }

        [Fact]
        public void DownloadExe_ExportsCennikAndImportsToA()
        {
            using (Work w = new Work())
            {
                w.Write("AXED/cennik.txt", "12|,x,5901234567890|,y,3.50\r\n");
                w.Marker("produkty.start");
                w.RunCopy("download.exe", "/e", "x");
                Assert.Equal(new[] { "12|5901234567890|0|3.5|1" }, w.Rows("select * from produkty"));

                w.Sql("insert into kody values ('5901234', 12, 1.5, 1)");
                w.Marker("kody.start");
                w.RunCopy("download.exe", "/i");
                // Its import writes the file a, where the row 5901234, 12 becomes d,5901234,12,y,
                // and empties kody.
                Assert.Equal("d,5901234,12,y\r\n", w.Read("a"));
                Assert.Empty(w.Rows("select * from kody"));
            }
        }

        [Fact]
        public void Errors_ShowTheirMessages()
        {
            // Without the device folder no terminal is docked.
            using (Work w = new Work(false))
                Assert.StartsWith("Sprawdź, czy ActiveSync jest włączony", Assert.Single(w.Run("ciph8000", "/e")));
            using (Work w = new Work())
            {
                // The driver reports the missing DLL by its file name.
                File.Delete(w.Path("OpenNETCF.Desktop.Communication.dll"));
                Assert.Equal(new[] { "Brak pliku: OpenNETCF.Desktop.Communication.dll" }, w.Run("ciph8000", "/e"));
            }
            // No kody.start marker, so /i gets no answer from the terminal program.
            using (Work w = new Work())
                Assert.StartsWith(NoAnswer + ", sprawdź czy jesteś w opcji Wyslij kody", Assert.Single(w.Run("ciph8000", "/i")));
            using (Work w = new Work())
            {
                w.Marker("produkty.start");
                // The price abc can't be stored: the run reports a write error and leaves
                // terminal.err on the device.
                w.Write("produkty.txt", "111\tTowar\tabc\t1\r\n");
                Assert.StartsWith("Błąd zapisu do bazy produktów", w.Run("ciph8000", "/e")[0]);
                Assert.True(File.Exists(w.Device("terminal.err")));
            }
        }
    }
}
