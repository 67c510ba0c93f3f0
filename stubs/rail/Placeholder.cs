namespace rail { }
