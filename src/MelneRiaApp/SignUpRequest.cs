/*
 * Runs an account sign-up: SignUpAsync checks that user name, email and password are non-empty and
 * starts the service call, then OnSignUp turns the service's integer result into a Status raised
 * on Completed.
 */
using System;
using LanvoNia;

namespace MelneRiaApp
{
	public class SignUpRequest
	{
		/// <summary>
		/// OnSignUp casts the service's integer straight to Status, so these values must match its
		/// result codes.
		/// </summary>
		public enum Status
		{
			Success = 0,
			InvalidUserName = 1,
			InvalidPassword = 2,
			InvalidQuestion = 3,
			InvalidAnswer = 4,
			InvalidEmail = 5,
			DuplicateUserName = 6,
			DuplicateEmail = 7,
			UserRejected = 8,
			InvalidProviderUserKey = 9,
			DuplicateProviderUserKey = 10,
			ProviderError = 11,
			GenericError = 400,
			PasswordMismatch = 401,
			NetworkError = 402
		}

		public delegate void SignUpCompletedHandler(Status result);

		public event SignUpCompletedHandler Completed;

		public SignUpRequest()
			: this(null)
		{
		}

		/// <summary>
		/// Adding a null handler leaves Completed null, so after the parameterless constructor a
		/// caller must subscribe before any result is heard.
		/// </summary>
		public SignUpRequest(SignUpCompletedHandler completed)
		{
			Completed += completed;
		}

		public void SignUpAsync(string userName, string email, string password)
		{
			if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
			{
				TimeRecorderService service = new TimeRecorderService();
				service.SignUpCompleted += OnSignUp;
				service.SignUpAsync(userName, email, password);
			}
			else
			{
				// Empty input is reported as GenericError (400) without contacting the service.
				OnSignUp((int)Status.GenericError, null);
			}
		}

		private void OnSignUp(int result, Exception e)
		{
			// With no subscriber the result is dropped.
			if (Completed != null)
			{
				// An HTTP not-found error is reported as NetworkError (402).
				if (TimeRecorderServiceUtil.IsHttpNotFound(e))
				{
					result = (int)Status.NetworkError;
				}
				Completed((Status)result);
			}
		}
	}
}
