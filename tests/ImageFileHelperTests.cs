using System;
using System.IO;
using WindowsPhoneApp;
using Xunit;

public class ImageFileHelperTests
{
    [Fact]
    public void SavesLoadsAndDeletesAFile()
    {
        byte[] bytes = { 0xFF, 0xD8, 1, 2, 3 };
        ImageFileHelper.SaveFile("test.jpg", new MemoryStream(bytes));
        Assert.Equal(bytes, ImageFileHelper.LoadFile("test.jpg").Bytes);
        ImageFileHelper.DeleteFile("test.jpg");
        Assert.ThrowsAny<Exception>(() => ImageFileHelper.LoadFile("test.jpg"));
    }
}
