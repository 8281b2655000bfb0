/*
 * Fills two grids with one shared list of 100 sample rows whose three Group columns cycle with
 * periods 3, 2 and 5.
 */
using DevExpress.Xpf.Core;
using MileLio.Commons.UI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : DXWindow
    {
        public TestWindow()
        {
            InitializeComponent();

            List<TestData> testDatas = new List<TestData>();
            // Row j gets Group1 = j % 3, Group2 = j % 2 and Group3 = j % 5; for j = 7 that gives
            // Text "Row7", Number 7, Group1 1, Group2 1, Group3 2.
            for (int j = 0; j < 100; j++)
                testDatas.Add(new TestData() { Text = "Row" + j.ToString(), Number = j, Group1 = j % 3, Group2 = j % 2, Group3 = j % 5 });

            // The same list is assigned to both ItemsSource properties, so both controls show the
            // same objects.
            grid.ItemsSource = GridData.ItemsSource = testDatas;
   
        }
        public class TestData
        {
            public string Text { get; set; }
            public int Number { get; set; }
            public int Group1 { get; set; }
            public int Group2 { get; set; }
            public int Group3 { get; set; }
        }
    }
}
