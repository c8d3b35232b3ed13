public delegate void SimpleCallback();
