/*
 * Answers the OCR engine's image password callback without giving a password, and records in a
 * resettable flag that it was asked.
 */
using FREngine;
using DbCapCommon;
using OCRData;

namespace DbCapOCRServer
{
	public class HandlePassword : IImagePasswordCallback
	{
		private bool _called = false;

		public HandlePassword(){}

		public string GetPassword(bool OwnerNeeded, ref bool IsResultValid)
		{
			this._called = true;
			return "";
		}

		public bool WasCalled
		{
			get {return this._called;}
			set {this._called = value;}
		}
	}
}
