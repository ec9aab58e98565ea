/*
 * Fetches a promotion for this product from the public API on a worker thread. When a successful
 * reply with a titled promotion comes back, it shows the promotion as a balloon tip from a new
 * tray icon. The icon is disposed when the tip is clicked or closed, or when the application
 * exits. Any failure in the fetch, the parsing or the display is swallowed, so the check never
 * reaches its caller.
 */
using ExamCreator.DataClass;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Shows the product's current promotion, if the public API has one, as a tray notification.
    /// </summary>
    public class TrayNotifier
    {
        public void CheckForCoupon()
        {
            Task.Run(() =>
            {
                try
                {
                    ApiClient apiClient = new ApiClient("");
                    // Result blocks only the worker thread until the reply arrives, not the UI
                    // thread.
                    var response = apiClient.GetAsync(Properties.Resources.PublicAPI + "promotion/" + Properties.Resources.AppCodeName, null).Result;
                    if (string.IsNullOrEmpty(response)) return;
                    var result = JsonConvert.DeserializeObject<ApiResponse<Promotion>>(response);
                    if (result == null || !result.Success || result.Data == null || string.IsNullOrEmpty(result.Data.Title)) return;
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => Show(result.Data));
                }
                catch
                {
                }
            });
        }

        // Runs on the UI thread, whose message loop the tray icon needs.
        private static void Show(Promotion promotion)
        {
            var icon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = Properties.Resources.AppName,
                Visible = true
            };
            // Clicking opens the promotion's link. Each of these handlers disposes the icon, so it
            // leaves the tray however the tip ends.
            icon.BalloonTipClicked += (s, e) => { UiHelper.OpenUrl(promotion.Url); icon.Dispose(); };
            icon.BalloonTipClosed += (s, e) => icon.Dispose();
            System.Windows.Application.Current.Exit += (s, e) => icon.Dispose();
            icon.ShowBalloonTip(10000, promotion.Title, promotion.Text, System.Windows.Forms.ToolTipIcon.Info);
        }
    }
}
