using Xunit;

namespace ObmeLio.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ReturningUserStartsWithTheirPatientAndTabs()
        {
            Assert.Equal(app.PatientId, app.SelectedPatientId());
            int tabs = app.Run(() => ((System.Windows.Forms.TabControl)AppFixture.Field(typeof(global::ObmeLio.ObmeLio), "tabControl")).TabPages.Count);
            Assert.Equal(20, tabs);
            Assert.Empty(app.TakeDialogs());
        }
    }
}
