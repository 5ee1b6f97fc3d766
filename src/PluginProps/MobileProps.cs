namespace PluginProps
{
	public enum InAppType
	{
		InAppNoPayment 			= 0, 
		InAppNoWantToBuy 		= 1, 	// 結帳時按取消按鈕 (目前無法使用)
		InAppWantToBuy 			= 2, 	// 開始結帳時
		InAppFailed 			= 3, 	// 結帳失敗時 (目前不需使用)
		InAppRestored 			= 4, 	// 結帳讀取已完成時
		InAppRestoredFailed 	= 5, 	// 結帳讀取失敗時 (問題主因是Apple的網路有問題，是否要依靠Apple有排除錯誤，請使用者自行連線）
		InAppBuyed				= 6,
		InAppRefound			= 7,
	}

	// 設定Ad的類型
	public enum AdUserType
	{
		BANNER = 1,		// 橫幅
		SQUARE = 2,		// 矩型
	}

	// 設定Ad的位置
	public enum AdUserPos
	{
		/// <summary>
		/// Each position is the sum of two powers of two, e.g. TOPLEFT 3 = 1 | 2 and CENTER 48 = 16
		/// | 32, so keep values distinct bit pairs.
		/// </summary>
		TOPLEFT 	= 3, 
		TOP 		= 34, 
		TOPRIGHT 	= 6, 
		LEFT 		= 17, 
		CENTER 		= 48, 
		RIGHT 		= 20, 
		BOTTOMLEFT 	= 9, 
		BOTTOM 		= 40, 
		BOTTOMRIGHT = 12, 
	}
	
	// 取得日期的時間單位
	public enum CalendarUnit
	{
		/// <summary>
		/// Single-bit flags that can be OR'd together, e.g. Year | Month = 4 | 8 = 12; shifts must
		/// match the named kCFCalendarUnit constants.
		/// </summary>
		Year = 1 << 2, 	// kCFCalendarUnitYear
		Month = 1 << 3, 	// kCFCalendarUnitMonth
		Day = 1 << 4, 	// kCFCalendarUnitDay
		Hour = 1 << 5, 	// kCFCalendarUnitHour
		Minute = 1 << 6, 	// kCFCalendarUnitMinute
		Second = 1 << 7, 	// kCFCalendarUnitSecond
		Week = 1 << 8, 	// kCFCalendarUnitWeek
	}
}
