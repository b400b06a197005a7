using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;

using ControlsExtensions;
using FinanceMath;
using NetFinanceData;
using ReturnGraph;
using GeneralHelpers;
using GeneralHelpers.windows;

namespace Calnedex
{
    /// <summary>
    /// static helper functions
    /// </summary>
    public static class StaticFunctions
    {
        #region common functions
        /// <summary>
        /// delete all old files according to date
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="toDate"></param>
        public static void deleteAllFilesAt(String folderName, DateTime toDate)
        {
            String[] dirs = Directory.GetFiles(folderName);

            // file name must have a time stamp of yyyyMMdd
            foreach (String file in dirs)
            {
                String dtstr = file.Substring(file.LastIndexOf("_")+1, 8);
                DateTime dt = DateTime.ParseExact(dtstr, "yyyyMMdd", null);
              
                // if date stamp, is older than toDate delete it
                if (dt < toDate)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception) { }
                }
            }

        }

        #endregion Strategyf

        #region common functions

#pragma warning disable 169        
        /// <summary>
        /// initialize notice of type "What is new?"
        /// </summary>
        private static NoticeWindow.Baloon intialzeWhatIsNew(ToolTipEx tooltip)
        {
            const String AllNotices = @"images\Baloon\Notices\"; 

            NoticeWindow.Baloon mb = new NoticeWindow.Baloon();
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(AllNotices + @"number_1.png", AllNotices + @"wiz_3.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(AllNotices + @"number_2.png", AllNotices + @"wiz_3.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(AllNotices + @"number_3.png", AllNotices + @"wiz_3.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(AllNotices + @"number_4.png", AllNotices + @"wiz_3.png"));
            mb.tooltip = tooltip;

            return mb;
        }
#pragma warning restore 169        

        public static ToolTipEx initializeTooltips(Control parent, params UIElement[] elements)
        {
            //
            // boards
            // 
            const String toolTopText = "This is the currently selected strategy. \r\n" +
                                    "On left you can see current greek values. \r\n" + 
                                    "On right most are option prices.  \r\n" +
                                    "On top left the underlying stock price, and on right the required settlement \r\non the expiration date.";


            const String userGuidText               = @"for more information use the user guid";

            // init tool tips
            ToolTipEx tooltip_topBoards = new ToolTipEx(toolTopText);
            ToolTipEx tooltip_successfulUpdate = new ToolTipEx(userGuidText);
            ToolTipEx tooltip_macro = new ToolTipEx(userGuidText);
            ToolTipEx tooltip_RangeChecker = new ToolTipEx(userGuidText);
            ToolTipEx tooltip_maintenance = new ToolTipEx(userGuidText);
            ToolTipEx tooltip_alert = new ToolTipEx(userGuidText);          
                                                
            parent.ToolTip = tooltip_topBoards;                        
            ((OptionViewPage)parent).display.greeksBlackBox.ToolTip = tooltip_topBoards;
            ((OptionViewPage)parent).display.top_leftPrice.ToolTip = tooltip_topBoards;
            ((OptionViewPage)parent).display.top_rightPrice.ToolTip = tooltip_topBoards;

            ((OptionViewPage)parent).display.macroControl.ToolTip = tooltip_macro;
            ((OptionViewPage)parent).RangeCheckerButton.ToolTip = tooltip_RangeChecker;            
            ((OptionViewPage)parent).maintenanceButton.ToolTip = tooltip_maintenance;
            ((OptionViewPage)parent).AlertButton.ToolTip = tooltip_alert;
            ((OptionViewPage)parent).updateButton.ToolTip = tooltip_successfulUpdate;
            return tooltip_successfulUpdate; 
        }
     
        /// <summary>
        /// show bulletin intro page 
        /// </summary>
        public static void introBulletin(Control parent)
        {
            ToolTipEx tooltip_successfulUpdate = new ToolTipEx(@"Update completed");
            ToolTipEx tooltip_undelyingUpdate = new ToolTipEx(@"Underlying change");
            ToolTipEx tooltip_exchangeboards = new ToolTipEx("exchange boards \r\n yellow - LIVE quotes \r\n blue - Delayed quotes");
            ToolTipEx tooltip_topBoards = new ToolTipEx("strategy greeks: value \r\ndelta - price sensetivity for $1 change in underlying asset's price\r\n gamma - how much will delta change for $1 change in underlying asset's price\r\n theta - how much strategy value will be decayed for ONE calendar day\r\n vega - how much strategy value will change for 1% change in implied volatility");


            // define bulletin
            NoticeWindow.Baloon mb = new NoticeWindow.Baloon();

            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_1.png", @"images\Baloon\Notices\wiz_1.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_2.png", @"images\Baloon\Notices\Buy.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_3.png", @"images\Baloon\Notices\Sell.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_4.png", @"images\Baloon\Notices\wiz_14.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_5.png", @"images\Baloon\Notices\Future.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_6.png", @"images\Baloon\Notices\buy_call.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_7.png", @"images\Baloon\Notices\sell_call.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_8.png", @"images\Baloon\Notices\buy_put.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_9.png", @"images\Baloon\Notices\sell_put.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_10.png", @"images\Baloon\Notices\underlying_change.png", tooltip_undelyingUpdate));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_11.png", @"images\Baloon\Notices\wiz_6.png", tooltip_successfulUpdate));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_12.png", @"images\Baloon\Notices\wiz_7.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_13.png", @"images\Baloon\Notices\wiz_8.png", tooltip_exchangeboards));            
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_14.png", @"images\Baloon\Notices\wiz_9.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_15.png", @"images\Baloon\Notices\wiz_10.png", tooltip_topBoards));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_16.png", @"images\Baloon\Notices\wiz_11.png"));
            mb.bulletList.Add(new NoticeWindow.ListImagesContainer(@"images\Baloon\Notices\number_17.png", @"images\Baloon\Notices\wiz_13.png"));

            //
            // initialize what-is-new notice and tooltips
            //
            NoticeWindow.Baloon mb1 = intialzeWhatIsNew(tooltip_topBoards); 
            mb1.parent = parent;

            // load intro bulletin
            NoticeWindow.Baloon mb0 = NoticeWindow.Baloon.Load();
            if (mb0 == null)
            {
                //
                // update baloon index
                //

                if (mb.index < mb1.index)
                {
                    mb1.Save();
                    NoticeWindow.showBaloon(mb1);
                }
                else
                {
                    mb.Save();
                    NoticeWindow.showBaloon(mb);
                }
            }
            else
            {
                //
                // if what is new exist show
                //
                if (mb0.index < mb1.index)
                {
                    mb1.Save();
                    NoticeWindow.showBaloon(mb1);
                }
            }                
        }
        #endregion tool tips
    }
}
