/*
 * Checks that the file name is the typed name with dots, colons, slashes and question marks
 * removed and outer spaces trimmed, and that Cancel clears it and closes without OK.
 */
using MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel;
using Xunit;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Tests
{
    public class SaveTemplateDialogViewModelTests
    {
        [Fact]
        public void TheSaveDialogDerivesTheFileNameAndCancelClearsIt()
        {
            var viewModel = new SaveTemplateDialogViewModel(null, true) { Name = ". Plan: A/B? ." };
            Assert.Equal("Plan AB", viewModel.FileName);

            viewModel.CancelCommand.Execute(null);
            Assert.Null(viewModel.FileName);
            Assert.True(viewModel.IsClose);
            Assert.False(viewModel.IsOk);
        }
    }
}
