/*
 * Tests how the view model's xap collections follow one another, and how TryAddXapItem rejects
 * duplicates. Each test gets a new view model, since xUnit creates a new instance for every test.
 */
using System;
using DrateZo.WP7Tools.XapTools;
using Elvatec.Deploy.ViewModels;
using Xunit;

namespace Elvatec.Deploy.Tests
{
    public class XapViewModelTests
    {
        private readonly XapViewModel viewModel = new XapViewModel();

        [Fact]
        public void CollectionsMirrorEachOther()
        {
            EzXap first = new EzXap("a.xap") { AppGuid = Guid.NewGuid() };
            EzXap second = new EzXap("b.xap") { AppGuid = Guid.NewGuid() };

            // OperateXapCol mirrors DownloadingXapCol in content and order, including moves.
            this.viewModel.DownloadingXapCol.Add(first);
            this.viewModel.DownloadingXapCol.Add(second);
            Assert.Equal(new[] { first, second }, this.viewModel.OperateXapCol);
            this.viewModel.DownloadingXapCol.Move(1, 0);
            Assert.Equal(new[] { second, first }, this.viewModel.OperateXapCol);

            // Removing an item from DownloadXapCol also takes it out of DownloadingXapCol, and so
            // out of OperateXapCol.
            this.viewModel.DownloadXapCol.Add(second);
            this.viewModel.DownloadXapCol.Remove(second);
            Assert.Equal(new[] { first }, this.viewModel.DownloadingXapCol);
            Assert.Equal(new[] { first }, this.viewModel.OperateXapCol);

            this.viewModel.InputXapCol.Add(first);
            this.viewModel.DeployXapCol.Add(first);
            this.viewModel.DeployXapCol.Add(second);
            // Removing an item from InputXapCol also removes it from DeployXapCol, leaving only
            // second.
            this.viewModel.InputXapCol.Remove(first);
            Assert.Equal(new[] { second }, this.viewModel.DeployXapCol);
        }

        [Fact]
        public void TryAddXapItemRefusesTheSameGuidOrPath()
        {
            EzXap xap = new EzXap("a.xap") { AppGuid = Guid.NewGuid() };
            Assert.True(this.viewModel.TryAddXapItem(xap, this.viewModel.InputXapCol));

            // An item is refused if its Guid or its file path matches one already in the
            // collection. A null path with a new Guid is accepted.
            Assert.False(this.viewModel.TryAddXapItem(new EzXap("other.xap") { AppGuid = xap.AppGuid }, this.viewModel.InputXapCol));
            Assert.False(this.viewModel.TryAddXapItem(new EzXap("a.xap") { AppGuid = Guid.NewGuid() }, this.viewModel.InputXapCol));
            Assert.True(this.viewModel.TryAddXapItem(new EzXap(null) { AppGuid = Guid.NewGuid() }, this.viewModel.InputXapCol));
            Assert.Equal(2, this.viewModel.InputXapCol.Count);
        }
    }
}
