/*
 * Exercises the base library's helpers: text parsing with fallbacks, colour and font round trips
 * through text and project XML, the generic connection manager over an in-memory SQLite database,
 * and the exception dialog. Tests that show a dialog pass their call to Fecha. Its timer closes
 * the first form that appears and reports that form's title and lblMessage text, so the test never
 * waits on a user.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Mono.Data.Sqlite;
using RenleVan.Base;
using Xunit;

namespace RenleVan.Tests.Base
{
    public class BaseTests
    {
        [Fact]
        public void ParsingHelpersFallBackOnBadText()
        {
            // Each helper returns a default instead of throwing: unparsable text gives 0, null
            // gives 0.0, and "1" is not read as true. A value beyond double range gives
            // double.MaxValue.
            Assert.Equal(0, Utils.LeNoInt("x"));
            Assert.Equal(0.0, Utils.LeNoDouble(null));
            Assert.Equal(double.MaxValue, Utils.LeNoDouble("1e999"));
            Assert.False(Utils.LeNoBoolean("1"));
        }

        [Fact]
        public void ColoursRoundTripThroughText()
        {
            Color c = Color.FromArgb(10, 20, 30, 40);
            // Alpha 10 must survive the round trip, so the text form carries all four components;
            // three components give an opaque colour.
            Assert.Equal(c.ToArgb(), Utils.StringToColor(Utils.ColorToString(c)).ToArgb());
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Utils.StringToColor("1,2,3").ToArgb());
            // Empty text yields Color.Empty, while a component outside 0..255, such as 300, yields
            // White.
            Assert.True(Utils.StringToColor("").IsEmpty);
            Assert.Equal(Color.White.ToArgb(), Utils.StringToColor("1,300,2").ToArgb());
        }

        [Fact]
        public void FontRoundTripsThroughProjectXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter wr = XmlWriter.Create(sb))
                VSUtils.GravaFonte(wr, new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold | FontStyle.Italic));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            Font f = VSUtils.CarregaFonte(doc.DocumentElement);
            Assert.Equal(12f, f.Size);
            Assert.True(f.Bold && f.Italic && !f.Underline);
            // A null element falls back to a 10-point font.
            Assert.Equal(10f, VSUtils.CarregaFonte(null).Size);
        }

        [Fact]
        public void ConnectionManagerRunsCommandOnOpenConnection()
        {
            // SInit configures the static instance that ExecuteInContext uses; the lambda receives
            // the connection already open.
            ConnectionManager<SqliteConnection>.SInit("Data Source=:memory:");
            object result = null;
            ConnectionState state = ConnectionState.Closed;
            ConnectionManager<SqliteConnection>.ExecuteInContext(con =>
            {
                state = con.State;
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "select 6*7";
                    result = cmd.ExecuteScalar();
                }
            });
            Assert.Equal(ConnectionState.Open, state);
            // SQLite returns integers as Int64, hence the conversion before comparing with 42L.
            Assert.Equal(42L, Convert.ToInt64(result));
        }

        [Fact]
        public void ConnectionManagerShowsFailureAndConnectsLater()
        {
            // no connection string yet: every attempt fails and the error is shown
            ConnectionManager<SqliteConnection> cm = new ConnectionManager<SqliteConnection>();
            SqliteConnection con = null;
            // Without Init, GetConnection shows an error dialog instead of throwing, and con stays
            // null; Fecha closes the dialog and returns "title|message".
            Assert.StartsWith("Exception - Erro ao obter connection", Fecha(() => con = cm.GetConnection()));
            Assert.Null(con);

            cm.Init("Data Source=:memory:");
            con = cm.GetConnection();
            Assert.Equal(ConnectionState.Open, con.State);
            cm.ReleaseConnection(con);
        }

        [Fact]
        public void ExceptionDialogOpensAndCloses()
        {
            // The title is "Exception - " plus the caption argument, and the label starts with the
            // exception's message.
            Assert.StartsWith("Exception - teste|falhou", Fecha(() => FrmException.Show("teste", new InvalidOperationException("falhou"))));
        }

        /// <summary>Runs job, closing the first dialog it shows; returns that dialog's title and message.</summary>
        static string Fecha(Action job)
        {
            string shown = null;
            // Ticks reach the handler through the message loop that the dialog runs while job is
            // blocked inside it.
            Timer t = new Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                // Prefers the active form but falls back to the first open one; with no form yet,
                // the tick waits for the next.
                Form f = Form.ActiveForm ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
                if (f == null) return;
                // Stopped before closing, so a later tick cannot catch some other form.
                t.Stop();
                shown = f.Text + "|" + f.Controls["lblMessage"].Text;
                f.Close();
            };
            t.Start();
            job();
            // If job never showed a dialog, shown stays null.
            t.Dispose();
            return shown;
        }
    }
}
